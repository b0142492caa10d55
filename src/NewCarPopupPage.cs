/*
 * Collects a new vehicle plate in a popup, cleans it, and then either shows an alert, asks for
 * confirmation, or passes the plate and note to the model and closes. Model must be set before
 * confirm is pressed, because every alert text and the duplicate check read from it. The direct
 * path and the confirmed-warning path both end in SelectCar, which flags the model and pops this
 * popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
    public partial class NewCarPopupPage : PopupPage
    {
        private CarViewViewModel model;

        /// <summary>
        /// Setting Model also makes it the binding context, so the page's bindings follow the new
        /// instance.
        /// </summary>
        public CarViewViewModel Model
        {
            get => model;
            set
            {
                model = value;
                BindingContext = model;
            }
        }

        public NewCarPopupPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            regNbrEntry.Unfocus();
            // The entry is emptied on every appearance, so a reused popup starts blank.
            regNbrEntry.Text = "";
            regNbrEntry.Focus();
        }

        //NOTE: We need disable the back and the background button so the user can't remove the popup if he doesn't need to.
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the popup stays open.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped.
            return false;
        }

        void OnConfirmClicked(object sender, EventArgs e)
        {
            var regNbr = "";
            if (regNbrEntry.Text != null)
            {
                // The text is upper-cased before stripping, so "abc-123 " becomes "ABC123", and
                // the length checks count only the kept letters and digits.
                regNbr = System.Text.RegularExpressions.Regex.Replace(regNbrEntry.Text.ToUpper(), @"[^A-ZÅÄÖÜa-zåäöü0-9]+", "");
            }

            if (regNbrNote.Text != null)
            {
                // The note keeps whitespace but loses other symbols, and the cleaned text is
                // written back into the field.
                regNbrNote.Text = System.Text.RegularExpressions.Regex.Replace(regNbrNote.Text, @"[^A-ZÅÄÖÜa-zåäöü0-9\s]+", "");
            }

            // Length checks run before the duplicate check; a plate of 8 to 12 characters that is
            // not in the list goes to the warning. For example, 10 characters asks for
            // confirmation and 13 shows the error.
            if (regNbr.Length < 2)
            {
                showTooShortError();
            }
            else if (regNbr.Length > 12)
            {
                showTooLongError();
            }
            else if (regNbr.Length > 7 && !checkIfRegNbrExistInList(regNbr))
            {
                showTooLongErrorWarning(regNbr);
                //NOTE: We need check if it's > 7, because if the reg_nbr it's 11 for example it shows the correct message
            }
            else if (checkIfRegNbrExistInList(regNbr))
            {
                showAlreadyExistsError();
            }
            else
            {
                SelectCar(regNbr);
            }
        }

        void OnCloseClicked(object sender, EventArgs e)
        {
           PopupNavigation.Instance.PopAsync(true);
        }

        async void showTooShortError()
        {
            await DisplayAlert(Model.showTooShortErrorTitle, Model.showTooShortErrorMessage, "OK");
        }

        async void showTooLongError()
        {
            await DisplayAlert(Model.showTooLongErrorTitle, Model.showTooLongErrorMessage, "OK");
        }

        async void showTooLongErrorWarning(string regNbr)
        {
            bool yesNo = await DisplayAlert(Model.showTooLongErrorWarningTitle, Model.showTooLongErrorWarningMessage, Model.yesButton, Model.noButton);
            if (yesNo)
            {
                SelectCar(regNbr);
            }
        }

        async void showAlreadyExistsError()
        {
            await DisplayAlert(Model.showAlreadyExistErrorTitle, Model.showAlreadyExistErrorMessage, "OK");
        }

        private bool checkIfRegNbrExistInList(string regNbr)
        {
            foreach (var car in Model.CarList)
            {
                // This is an exact, case-sensitive match against the already upper-cased plate.
                if (car.regNbr.Equals(regNbr))
                {
                    return true;
                }
            }
            return false;
        }
        private void SelectCar(string regNbr)
        {
            Model.comesFromNewCar = true;
            // A null note is passed on as an empty string.
            var nbrNote = string.IsNullOrEmpty(regNbrNote.Text) ? string.Empty : regNbrNote.Text;
            Model.SelectCar(regNbr, nbrNote);
            PopupNavigation.Instance.PopAsync(true);
        }

        private void regNbrEntry_Focused(object sender, FocusEventArgs e)
        {
        }
    }
}
