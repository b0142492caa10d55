/*
 * Keeps the user's garage of cars and the current selection for one parking mode, and saves both
 * through Settings. The constructor loads cars from the JSON garage string, merges in any numbers
 * from the comma-terminated Settings.Cars list, then rewrites the JSON. AddCar, RemoveCar and
 * SelectCar each update CarList and both stored forms. The SelectedCar setter raises OnCarSelected
 * and stores the chosen number under the short-term or long-term key picked by isShortTerm.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class CarViewViewModel
    {
        private Car selectedCar;
        /// <summary>
        /// Chooses which stored registration key the selection reads and writes: RegistrationNbr
        /// when true, RegistrationNbrLong when false.
        /// </summary>
        public bool isShortTerm;

        public event EventHandler<Car> OnCarSelected;
        

        public Car SelectedCar
        {
            // When nothing has been selected in this instance yet, falls back to a new Car built
            // from the stored number for the current mode, with an empty note, so the last choice
            // survives a restart; each such read returns a new object.
            get
            {   
                if (isShortTerm) {
                    if (!string.IsNullOrEmpty(Settings.RegistrationNbr) && selectedCar == null)
                    {
                        return new Car(Settings.RegistrationNbr, "");
                    }
                    else
                    {
                        return selectedCar;
                    }
                } else {
                    if (!string.IsNullOrEmpty(Settings.RegistrationNbrLong) && selectedCar == null)
                    {
                        return new Car(Settings.RegistrationNbrLong, "");
                    }
                    else
                    {
                        return selectedCar;
                    }
                }
                
            }
            // Setting null raises OnCarSelected with null and clears the stored number to an empty
            // string.
            private set
            {
                selectedCar = value;
                if (OnCarSelected != null)
                    OnCarSelected(this, value);
                if (isShortTerm) {
                    Settings.RegistrationNbr = value == null ? "" : value.regNbr;
                } else {
                    Settings.RegistrationNbrLong = value == null ? "" : value.regNbr;
                }
            }
        }

        public ObservableCollection<Car> CarList { get; set; } = new ObservableCollection<Car>();

        public bool comesFromNewCar;
        
        public CarViewViewModel(bool isShortTerm)
        {
            this.isShortTerm = isShortTerm;
            SetupCarList();
        }

        public void SetupCarList()
        {
            String carList;
            if (!string.IsNullOrEmpty(Settings.GarageJSONString))
            {
                var savedCars = JsonConvert.DeserializeObject<Car[]>(Settings.GarageJSONString);
                foreach (Car car in savedCars)
                {
                    CarList.Add(car);
                }
            }
            // Settings.Cars holds numbers each followed by a comma, so the last character is
            // dropped before splitting; for example "AB1,CD2," becomes "AB1,CD2" and yields two
            // numbers. Numbers already present from the JSON are skipped.
            if (Settings.Cars.Length > 0)
            {
                carList = Settings.Cars.Remove(Settings.Cars.Length - 1);
                string[] cars = carList.Split(new string[] { "," }, StringSplitOptions.None);
                foreach (string regNum in cars)
                {
                    Car existingCar = CarList.FirstOrDefault(p => p.regNbr == regNum);
                    if (existingCar == null)
                    {
                        CarList.Add(new Car(regNum, ""));
                    }
                }
            }
            else
            {
                carList = "";
            }
            // Writes the merged list back so the JSON also holds the cars that were only in
            // Settings.Cars.
            UpdateSetting();
        }

        public void RemoveCar(string lpNumber)
        {
            // Prefixing a comma lets the first entry match the ",number," pattern too: with Cars
            // "AB1,CD2,", removing AB1 gives ",AB1,CD2," then ",CD2," then "CD2,".
            Settings.Cars = ("," + Settings.Cars).Replace("," + lpNumber + ",", ",").Substring(1);
            // First throws if no car has this number.
            CarList.Remove(CarList.First(p => p.regNbr == lpNumber));
            UpdateSetting();
            // Because the getter can build a car from the stored number, this also clears a stored
            // selection that was never set in this instance.
            if (SelectedCar != null && SelectedCar.regNbr == lpNumber)
            {
                SelectedCar = null;
            }
        }

        private void UpdateSetting()
        {
            Settings.GarageJSONString = JsonConvert.SerializeObject(CarList);
        }

        public Car AddCar(string lpNumber, string note)
        {
            Car car = new Car(lpNumber, note);
            CarList.Add(car);
            UpdateSetting();
            // Appends the number with its trailing comma, keeping the format that SetupCarList and
            // RemoveCar expect. AddCar itself does not check for an existing entry; SelectCar
            // does.
            Settings.Cars = Settings.Cars + lpNumber + ",";
            return car;
        }

        /// <summary>
        /// Reuses a car with a matching number and adds it with the given note only when it is
        /// absent. It then goes through the setter, so the event fires and the setting is stored.
        /// </summary>
        public void SelectCar(string regNbr, string note = "")
        {
            var car = CarList.FirstOrDefault(p => p.regNbr == regNbr);
            if (car == null)
            {
                car = AddCar(regNbr, note);
            }
            SelectedCar = car;
        }

        /// <summary>
        /// These strings are read from Localization once, when the view model is constructed.
        /// </summary>
        public string showTooShortErrorTitle = Localization.tooShortErrorTitle;
        public string showTooShortErrorMessage = Localization.tooShortErrorMessage;
        public string showTooLongErrorTitle = Localization.tooLongErrorTitle;
        public string showTooLongErrorMessage = Localization.tooLongErrorMessage;
        public string showTooLongErrorWarningTitle = Localization.tooLongErrorWarningTitle;
        public string showTooLongErrorWarningMessage = Localization.tooLongErrorWarningMessage;
        public string yesButton = Localization.yes;
        public string noButton = Localization.no;
        public string showAlreadyExistErrorTitle = Localization.alreadyExistErrorTitle;
        public string showAlreadyExistErrorMessage = Localization.alreadyExistErrorMessage;
    }
}
