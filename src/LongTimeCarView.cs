/*
 * Lets the user pick, add or delete saved registration plates kept in Settings.Cars, a single
 * string where each plate is followed by a comma. Both constructors read that string into carList
 * and build the page around a ListView of it. Only one of the two parent views is set, and it
 * decides what happens after a plate is chosen through selectCarAndGoBack. From the plate-creation
 * view, the chosen plate is written back into that view. From the parking view, the plate on
 * purchasedTicket is changed through a backend request. The nested NewCarPopupPage checks typed
 * plates, appends them to Settings.Cars and then takes the same select path as a tapped row.
 */
using System;
using Android.Content.PM;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class LongTimeCarView : ContentPage
    {
        private ButtonAppCompat backButton;
        private ButtonAppCompat emptyButton;
        private Image zalreroLogo;
        private StackLayout menuStack;
        private StackLayout stack;
        /// <summary>
        /// Rows shown by regNbrListView, one Car per plate in Settings.Cars; each constructor
        /// rebuilds it, and so do a cancelled ticket change for a new car and DeleteRegNbr.
        /// </summary>
        private List<Car> carList;
        private ListView regNbrListView;
        public string selectedRegistrationNumberForDelete;
        /// <summary>
        /// Static, so every LongTimeCarView and every popup shares this one entry and its text; the
        /// save paths clear it so the next popup opens empty.
        /// </summary>
        private static FixedSizeEntry regNbrEntry = new FixedSizeEntry(24)
        {
            Placeholder = "e.g. ABC123",
            FontSize = 24,
            TextColor = Color.Black.ToFormsColor(),
            BackgroundColor = Color.White.ToFormsColor()
        };
        /// <summary>
        /// Guards against double taps and double navigation: a row tap or the back button sets it,
        /// and only the same-plate or declined branches of ChangeRegNbrOnTicket clear it again.
        /// </summary>
        private bool lockedClick = false;
        /// <summary>
        /// Set only by the first constructor; when non-null, a chosen plate is handed back to this
        /// view.
        /// </summary>
        private LongTimeCreateParkingView longTimeCreateParkingView;
        /// <summary>
        /// Set only by the second constructor together with purchasedTicket; a chosen plate then
        /// replaces the plate on that ticket.
        /// </summary>
        private LongTimeParkingView longTimeParkingView;
        private PurchasedTicket purchasedTicket;
        /// <summary>
        /// Shares the header's last slot with emptyButton; activateActivityIndicator and
        /// stopActivityIndicator swap which of the two is visible.
        /// </summary>
        private ActivityIndicator activityIndicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.End, Color = Color.StartParkingButton.ToFormsColor(),
            HeightRequest = 50, WidthRequest = 50, IsVisible = false };

        /// <summary>
        /// Modal dialog with the shared regNbrEntry; it checks the typed plate and, if it is
        /// accepted, stores it and selects it on the owning LongTimeCarView.
        /// </summary>
        public class NewCarPopupPage : PopupPage
        {
            private LongTimeCarView longTimeCarView;

            public NewCarPopupPage(LongTimeCarView view)
            {
                longTimeCarView = view;

                GoogleAnalyticsServiceConnect.TrackAppEvent(GoogleAnalyticsEventCategory.AddCarButtonPress,
                    "Add car button pressed");

                StackLayout stackLayout = new StackLayout
                {
                    Padding = 10,
                    Margin = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White.ToFormsColor()
                };

                // On iOS the card gets a fixed height of 120; other platforms size it from the
                // content.
                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    stackLayout.HeightRequest = 120;
                }

                ButtonAppCompat save = new ButtonAppCompat(16)
                {
                    TextColor = Color.White.ToFormsColor(),
                    BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                    Text = Localization.Save,
                    HeightRequest = 40,
                    WidthRequest = 115,
                    CornerRadius = 20
                };

                ButtonAppCompat close = new ButtonAppCompat(16)
                {
                    TextColor = Color.White.ToFormsColor(),
                    BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                    Text = Localization.close,
                    HeightRequest = 40,
                    WidthRequest = 115,
                    CornerRadius = 20
                };

                FixedSizeLabel enterLabel = new FixedSizeLabel(20)
                {
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black.ToFormsColor(),
                    Text = Localization.registrationNumber
                };

                save.Clicked += (s, e) =>
                {
                    // A null entry text becomes an empty string and fails the length check below
                    // as too short.
                    string regNbr = "";

                    if (regNbrEntry.Text != null)
                    {
                        // Upper-cases first and then keeps only letters, including Å, Ä and Ö, and
                        // digits; for example "abc-12 3" becomes "ABC123".
                        regNbr = Regex.Replace(regNbrEntry.Text.ToUpper(), "[^A-ZÅÄÖa-zåäö0-9]+", "");
                    }

                    // The checks run in order: under 2 characters is an error, over 12 is an
                    // error, 8 to 12 asks for confirmation unless already saved, and only then is
                    // the list checked for duplicates.
                    if (regNbr.Length < 2)
                    {
                        longTimeCarView.showTooShortError();
                        return;
                    }

                    if (regNbr.Length > 12)
                    {
                        longTimeCarView.showTooLongError();
                        return;
                    }

                    if (regNbr.Length > 7 && !checkIfRegNbrExistInList(regNbr))
                    {
                        // The popup stays open while the warning is shown; on a yes answer,
                        // SelectCar performs the same store, close and select steps as below.
                        longTimeCarView.showTooLongErrorWarning(longTimeCarView, regNbr);
                        return;
                    }

                    if (checkIfRegNbrExistInList(regNbr))
                    {
                        longTimeCarView.showAlreadyExistsError();
                        return;
                    }
                    
                    // Appends the plate plus its trailing comma, so the format SetupCarList
                    // expects is kept: "ABC123," becomes "ABC123,XYZ9,".
                    Settings.Cars = Settings.Cars + regNbr + ",";
                    PopupNavigation.Instance.PopAsync();
                    regNbrEntry.Text = "";
                    // Passes true so that a declined ticket change rebuilds the list and the new
                    // plate appears in it.
                    longTimeCarView.selectCarAndGoBack(regNbr, true);
                };

                close.Clicked += (s, e) =>
                {
                    PopupNavigation.Instance.PopAsync();
                };

                StackLayout buttonStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal
                };
                buttonStack.Children.Add(close);
                buttonStack.Children.Add(save);

                StackLayout verticalStack = new StackLayout { HorizontalOptions = LayoutOptions.Center, Padding = 10 };
                verticalStack.Children.Add(enterLabel);
                verticalStack.Children.Add(regNbrEntry);
                verticalStack.Children.Add(buttonStack);

                ScrollView scrollView = new ScrollView { HorizontalOptions = LayoutOptions.Center };
                scrollView.Content = verticalStack;

                stackLayout.Children.Add(scrollView);
                Content = stackLayout;
            }
            protected override void OnAppearing()
            {
                base.OnAppearing();
            }

            protected override void OnDisappearing()
            {
                base.OnDisappearing();
            }

            // ### Overrided methods which can prevent closing a popup page ###

            // Invoked when a hardware back button is pressed
            protected override bool OnBackButtonPressed()
            {
                // Return true if you don't want to close this popup page when a back button is pressed
                return true;
            }

            // Invoked when background is clicked
            protected override bool OnBackgroundClicked()
            {
                // Return false if you don't want to close this popup page when a background of the popup page is clicked
                return false;
            }

            /// <summary>
            /// Compares with exact, case-sensitive string equality against carList as loaded when
            /// the page was built; saved plates are already upper-cased.
            /// </summary>
            private bool checkIfRegNbrExistInList(string regNbr)
            {
                foreach (var car in longTimeCarView.carList)
                {
                    if (car.regNbr.Equals(regNbr))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Plate-selection mode for creating a new long-term parking; the chosen plate is returned
        /// to the given view.
        /// </summary>
        public LongTimeCarView(LongTimeCreateParkingView longTimeCreateParkingView)
        {
            this.longTimeCreateParkingView = longTimeCreateParkingView;
            NavigationPage.SetHasNavigationBar(this, false);
            carList = SetupCarList();

            SetupStack(carList);
        }
        
        /// <summary>
        /// Ticket mode: the chosen plate replaces the plate on the given purchased ticket through a
        /// request sent by the parking view.
        /// </summary>
        public LongTimeCarView(LongTimeParkingView longTimeParkingView, PurchasedTicket purchasedTicket)
        {
            this.longTimeParkingView = longTimeParkingView;
            this.purchasedTicket = purchasedTicket;
            NavigationPage.SetHasNavigationBar(this, false);
            carList = SetupCarList();

            SetupStack(carList);
        }

        /// <summary>
        /// Turns Settings.Cars into Car objects by cutting the last character, which is the
        /// trailing comma, and splitting on commas. For example, "ABC123,XYZ9," becomes
        /// "ABC123,XYZ9" and then two cars. An empty setting gives an empty list.
        /// </summary>
        private List<Car> SetupCarList()
        {
            string carsText;
            List<Car> carList = new List<Car>();

            if (Settings.Cars.Length > 0)
            {
                carsText = Settings.Cars.Remove(Settings.Cars.Length - 1);

                string[] cars = carsText.Split(new string[] { "," }, System.StringSplitOptions.None);

                foreach (string reg in cars)
                {
                    carList.Add(new Car(reg, ""));
                }
            }
            else
            {
                carsText = "";
            }

            return carList;
        }

        /// <summary>
        /// Builds the whole page again and replaces Content, so calling it a second time swaps in a
        /// new view tree and a new ListView. An empty list opens the add-car popup at once.
        /// </summary>
        private void SetupStack(List<Car> carList)
        {
            this.menuStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            this.backButton = new ButtonAppCompat(18)
            {
                Image = new FileImageSource
                {
                    File = "ic_arrow_back_black_24dp.png"
                },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };
            backButton.Clicked += OnBackButtonClicked;
            this.zalreroLogo = new Image
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Invisible spacer the same size as the back button, so the logo stays centred between
            // them.
            this.emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            this.menuStack.Children.Add(backButton);
            this.menuStack.Children.Add(zalreroLogo);
            this.menuStack.Children.Add(emptyButton);
            this.menuStack.Children.Add(activityIndicator);

            this.regNbrListView = new ListView();
            this.regNbrListView.ItemsSource = carList;
            this.regNbrListView.Margin = new Thickness(10, 0);
            regNbrListView.BackgroundColor = Color.White.ToFormsColor();
            // Each row binds its label to the Car's regNbr, and the row's delete button deletes
            // whatever plate that label is showing.
            this.regNbrListView.ItemTemplate = new DataTemplate(() =>
            {
                Label regNbrLabel = new FixedSizeLabel(18);
                regNbrLabel.SetBinding(Label.TextProperty, "regNbr");
                regNbrLabel.FontSize = 18;
                regNbrLabel.TextColor = Color.Black.ToFormsColor();
                regNbrLabel.BackgroundColor = Xamarin.Forms.Color.Transparent;
                regNbrLabel.VerticalOptions = LayoutOptions.Center;

                ButtonAppCompat deleteButton = new ButtonAppCompat(18)
                    {
                        Image = new FileImageSource
                        {
                            File = "ic_delete_black_24dp.png"
                        },
                        HeightRequest = 40,
                        WidthRequest = 40,
                        BackgroundColor = Color.White.ToFormsColor(),
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    deleteButton.Clicked += (object sender, EventArgs ea) => { DeleteRegNbr(regNbrLabel.Text); };
                    if (Device.RuntimePlatform.Equals(Device.iOS))
                    {
                        ViewCell ios = new ViewCell();
                        ios.View = new StackLayout
                        {
                            Padding = new Thickness(20, 10, 0, 10), Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            Children = {regNbrLabel, deleteButton}
                        };
                        return ios;
                    }
                    else
                    {
                        ViewCell android = new ViewCell();
                        android.View = new StackLayout
                        {
                            Padding = new Thickness(5, 10), Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            Children = {regNbrLabel, deleteButton}
                        };
                        return android;
                    }
            });
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                this.regNbrListView.Margin = new Thickness(0, 0);
            }
            
            // Only the first tap goes through until lockedClick is cleared again. In both branches
            // SelectedItem is reset, so the row loses its highlight and can be tapped again.
            regNbrListView.ItemTapped += (sender, e) =>
            {
                if (!lockedClick)
                {
                    lockedClick = true;
                    
                    var selectedItem = (Car) e.Item;

                    if (selectedItem == null)
                    {
                        DisplayAlert(Localization.errorTitle, Localization.regNbrListViewItemClickErrorMessage, "OK");
                    }
                    else
                    {
                        // Passes false because a tapped plate is already in the list, so there is
                        // nothing to add if the change is declined.
                        selectCarAndGoBack(selectedItem.regNbr, false);
                    }

                    ((ListView) sender).SelectedItem = null;
                }
                else
                {
                    ((ListView) sender).SelectedItem = null;
                }
            };

            StackLayout regNbrStack = new StackLayout {VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White.ToFormsColor()};

            StackLayout bottomStack = new StackLayout {VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White.ToFormsColor(), Padding = 10};

            ButtonAppCompat addNewCarButton = new ButtonAppCompat(18)
            {
                Text = Localization.newCarButton,
                TextColor = Color.White.ToFormsColor(),
                WidthRequest = 400,
                HeightRequest = 80,
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                VerticalOptions = LayoutOptions.End,
                CornerRadius = 20
            };
            
            bottomStack.Children.Add(addNewCarButton);
            
            addNewCarButton.Clicked += PopupButtonOnClicked;

            StackLayout stackLayout = new StackLayout
            {
                Padding = 15, BackgroundColor = Color.Background.ToFormsColor(),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            FixedSizeLabel fixedSizeLabel = new FixedSizeLabel(18);
            fixedSizeLabel.Text = Localization.pageLabelText;
            fixedSizeLabel.TextColor = Color.Black.ToFormsColor();
            fixedSizeLabel.HorizontalOptions = LayoutOptions.Center;
            stackLayout.Children.Add(fixedSizeLabel);
            
            this.stack = new StackLayout
            {
                BackgroundColor = Color.Background.ToFormsColor(),
                Spacing = 0
            };

            stack.Children.Add(menuStack);
            stack.Children.Add(stackLayout);

            regNbrStack.Children.Add(regNbrListView);
            regNbrStack.Children.Add(bottomStack);
            
            stack.Children.Add(regNbrStack);

            this.Content = stack;
            
            // Reports a page view each time the page is built, including when it is rebuilt after
            // a declined ticket change.
            GoogleAnalyticsServiceConnect.TrackAppPage("Car View");

            if (carList.Count == 0)
            {
                // On iOS the popup push is deferred through waitiOS instead of being done during
                // page construction.
                if (Device.RuntimePlatform.Equals(Device.iOS))
                {
                    waitiOS();
                }
                else
                {
                    showNewCarPopUp();
                }
            }
        }

        private async void waitiOS()
        {
            // Yields once, so the popup push runs after the constructor has returned.
            await Task.Delay(1);
            showNewCarPopUp();
        }
        
        private async void goBack()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Routes a chosen plate by mode. In plate-creation mode it reloads that view's car list
        /// from Settings.Cars, so a newly added plate is included, sets its button text and
        /// selected plate, and pops this page. In ticket mode it goes to ChangeRegNbrOnTicket. With
        /// neither view set, it only pops the page.
        /// </summary>
        private void selectCarAndGoBack(string regNbr, bool newCar)
        {
            if (longTimeCreateParkingView != null)
            {
                longTimeCreateParkingView.carList = longTimeCreateParkingView.SetupCarList();
                longTimeCreateParkingView.selectRegistrationNumberButton.Text = regNbr;
                longTimeCreateParkingView.selectedRegNr = regNbr;
                goBack();
            }
            else if (longTimeParkingView != null)
            {
                ChangeRegNbrOnTicket(regNbr, newCar);
            }
            else
            {
                goBack();
            }
        }

        /// <summary>
        /// Asks for confirmation before sending the change. Example message: changeString +
        /// "ABC123" + " " + till + " " + "XYZ9". The page is popped after any answer from the
        /// backend, whether or not it succeeds.
        /// </summary>
        private async void ChangeRegNbrOnTicket(string regNbr, bool newCar)
        {
            // Choosing the plate already on the ticket sends nothing, and it unlocks row taps so
            // another plate can be picked; a plate just added through the popup is shown.
            if (purchasedTicket.registrationNumber.Equals(regNbr))
            {
                await DisplayAlert(Localization.sameRegistrationTitle, Localization.sameRegistrationMessage, "OK");
                lockedClick = false;
                if (newCar)
                {
                    carList = SetupCarList();
                    SetupStack(carList);
                }
            }
            else
            {
                string message = Localization.changeString + purchasedTicket.registrationNumber + " "
                                 + Localization.till + " " + regNbr;

                // For tickets whose description contains "boende" and whose division code is "PM"
                // or "MMO", the rememberToUpdate text is added to the message.
                if (purchasedTicket != null && purchasedTicket.ticketDescription.Contains("boende"))
                {
                    if (purchasedTicket.companyDivisionCode.Equals("PM") ||
                        purchasedTicket.companyDivisionCode.Equals("MMO"))
                    {
                        message += Localization.rememberToUpdate;
                    }
                }
                
                var answer = await DisplayAlert(Localization.ChangeRegistrationNumber, message, Localization.yes, Localization.no);
                if (answer)
                {
                    // The spinner covers only the request; it is stopped before any result dialog
                    // opens.
                    activateActivityIndicator();
                    var internalResultCode =
                        await longTimeParkingView.requestSender.sendChangeRegistrationNumberOnTicketRequest(
                            purchasedTicket.registrationNumber, regNbr,
                            purchasedTicket.ticketCode, purchasedTicket.mCodeNumber);
                    
                    stopActivityIndicator();

                    // On failure, the infoText returned with the result code is shown as the error
                    // message.
                    if (internalResultCode.resultCode.Equals(InternalResultCode.SUCCESS))
                    {
                        await DisplayAlert("Ok", Localization.RegistrationNumberChanged, "OK");
                    }
                    else
                    {
                        await DisplayAlert(Localization.errorTitle, internalResultCode.infoText, "OK");
                    }
                    
                    goBack();
                }
                else
                {
                    // Declining unlocks taps and keeps the page open.
                    lockedClick = false;

                    // A plate added through the popup is already in Settings.Cars but not in
                    // carList, so the page is rebuilt to show it.
                    if (newCar)
                    {
                        carList = SetupCarList();
                        SetupStack(carList);
                    }
                }
            }
        }

        /// <summary>
        /// After the user confirms, the plate is removed from Settings.Cars and from every place
        /// showing it as selected: the long-term setting, the StartParkingView label and, in
        /// plate-creation mode, that view's button, which is reset to "...".
        /// </summary>
        private async void DeleteRegNbr(string regNbr)
        {
            var answer = await DisplayAlert(Localization.DeleteRegistrationNumber,
                    Localization.areYouSureToDelete + regNbr, Localization.yes, Localization.no);
            if (answer)
            {
                // Removes the whole plate together with its trailing comma, which keeps the
                // comma-terminated format of the rest of the string; a longer plate ending with
                // it stays.
                Settings.Cars = ("," + Settings.Cars).Replace("," + regNbr + ",", ",").Substring(1);

                if (regNbr.Equals(Settings.RegistrationNbrLong))
                {
                    Settings.RegistrationNbrLong = "";
                }

                if (regNbr.Equals(StartParkingView.registrationNbrLabel.Text))
                {
                    StartParkingView.registrationNbrLabel.Text = "...";
                }

                if (longTimeCreateParkingView != null)
                {
                    if (regNbr.Equals(longTimeCreateParkingView.selectRegistrationNumberButton.Text))
                    {
                        longTimeCreateParkingView.selectRegistrationNumberButton.Text = "...";
                    }
                }

                // Finds the index of the first Car whose regNbr equals the plate, so that one
                // entry can be removed from carList.
                int index = 0;

                foreach (var car in carList)
                {
                    if (car.regNbr.Equals(regNbr))
                    {
                        break;
                    }

                    index++;
                }

                carList.RemoveAt(index);

                // carList is a plain List that sends no change notifications, so ItemsSource is
                // set to null and then back again to make the ListView redraw without the removed
                // row.
                regNbrListView.ItemsSource = null;
                regNbrListView.ItemsSource = carList;
            }
        }

        private void PopupButtonOnClicked(Object sender, EventArgs eventArgs)
        {
            showNewCarPopUp();
        }

        private async void showNewCarPopUp()
        {
            var newCarPopupPage = new NewCarPopupPage(this);
            await Navigation.PushPopupAsync(newCarPopupPage);
        }

        /// <summary>
        /// Static counterpart of the popup's save steps, used after the user accepts a plate of 8
        /// to 12 characters. It appends to Settings.Cars, closes the top popup, clears the shared
        /// entry and selects the plate as a new car.
        /// </summary>
        private static void SelectCar(LongTimeCarView carView, string regNbr)
        {
            Settings.Cars = Settings.Cars + regNbr + ",";
            PopupNavigation.Instance.PopAsync();
            regNbrEntry.Text = "";
            carView.selectCarAndGoBack(regNbr, true);
        }

        private async void showTooShortError()
        {
            await DisplayAlert(Localization.tooShortErrorTitle,
                    Localization.tooShortErrorMessage, "OK");
        }
        
        private async void showTooLongError()
        {
            await DisplayAlert(Localization.tooLongErrorTitle,
                    Localization.tooLongErrorMessage, "OK");
        }

        /// <summary>
        /// A no answer leaves the popup open with the typed text, so the user can edit it.
        /// </summary>
        private async void showTooLongErrorWarning(LongTimeCarView carView, string regNbr)
        {
            var answer = await DisplayAlert(Localization.tooLongErrorWarningTitle,
                    Localization.tooLongErrorWarningMessage, Localization.yes, Localization.no);
            if(answer)
            {
                SelectCar(carView, regNbr);
            }
        }
        
        private async void showAlreadyExistsError()
        {
            await DisplayAlert(Localization.alreadyExistErrorTitle,
                Localization.alreadyExistErrorMessage, "OK");
        }
        
        /// <summary>
        /// Sets lockedClick before popping, so a second tap while the pop is running does nothing;
        /// the lock is never cleared here.
        /// </summary>
        private async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!lockedClick)
            {
                lockedClick = true;
                await Navigation.PopAsync();
            }
        }
        
        /// <summary>
        /// Replaces the spacer with the spinner in the header so the layout width stays the same.
        /// </summary>
        private void activateActivityIndicator()
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            emptyButton.IsVisible = false;
        }
        
        private void stopActivityIndicator()
        {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }
    }
}
