/*
 * Shows a popup that collects a note before a parking session starts. The constructor builds a
 * title, a text editor, and close and start buttons. The start button copies the typed text into
 * the parent view's ticket data, then closes the popup only if checkNoteRequirement returns true.
 * That check reads the company account's noteOnPurchase: "OPTIONAL" always proceeds, and any other
 * value requires a non-empty note. Proceeding stores the note in Settings and asks the parent view
 * to send the start-parking request.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Services;

namespace DorneNor.Shared {
    public class AddNoteOnPurchasePage: PopupPage {
        Editor editor;
        /// <summary>
        /// Declared dynamic, so ticketData, sendStartParking and checkIfSessionIsStarted are
        /// resolved at runtime. It is assigned only when the parent screen is a StartParkingView.
        /// </summary>
        dynamic theParentView;

        public AddNoteOnPurchasePage (CompanyAccount companyAccount, dynamic parentScreen) {
            
            if (parentScreen is StartParkingView) {
                theParentView = parentScreen as StartParkingView;
            }
            var mainContainer = new StackLayout {Margin = 20,Padding = 10,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.White.ToFormsColor() };

            var noteTitle = new FixedSizeLabel(18) {TextColor = Color.Black.ToFormsColor(), Text = Localization.ParkingNoteTitle, FontAttributes =FontAttributes.Bold  };
            // MaxLength caps the note at 255 characters.
            this.editor = new Editor() {Placeholder = Localization.ParkingNotePlaceholder,PlaceholderColor =Color.Gray.ToFormsColor(),  HeightRequest = 120,WidthRequest = 240, MaxLength = 255   };
            
            var btnClose = new ButtonAppCompat(16) { TextColor = Color.White.ToFormsColor(), BackgroundColor = Color.DarkGrayButton.ToFormsColor(), Text = Localization.close, HeightRequest = 40, WidthRequest = 110, CornerRadius = 20 };
            btnClose.Clicked += (s, e ) => {
                PopupNavigation.Instance.PopAsync();
            };

            var btnStartParking = new ButtonAppCompat(16) { TextColor = Color.White.ToFormsColor(), BackgroundColor = Color.DarkGrayButton.ToFormsColor(), Text = Localization.startParking, HeightRequest =40, WidthRequest = 110, CornerRadius = 20  };
            btnStartParking.Clicked += (s, e ) => {
                // The text is written before the check runs, so the parent's ticket data holds the
                // typed value even when the popup stays open.
                theParentView.ticketData.valueForNoteOnPurchase = editor.Text;

                // A false result keeps the popup open, with the editor showing the "Note Required"
                // placeholder.
                if (checkNoteRequirement(companyAccount)) {
                    PopupNavigation.Instance.PopAsync();
                }
            };

            var stackMainScroll = new ScrollView() {
                HorizontalOptions = LayoutOptions.Center
            };

            var stackMain = new StackLayout() {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(10,0,10,0)
            };
            stackMain.Children.Add (noteTitle);
            stackMain.Children.Add (editor);
            stackMain.Children.Add (btnClose);
            stackMain.Children.Add (btnStartParking);
            stackMainScroll.Content = stackMain;

            mainContainer.HeightRequest = stackMain.Height;

            mainContainer.Children.Add (stackMainScroll);

            this.Content = mainContainer;
        }

        bool checkNoteRequirement (CompanyAccount companyAccount) {
            // The comparison is exact and case-sensitive. Any other value, such as "optional" or
            // null, makes the note mandatory.
            if (companyAccount.noteOnPurchase == "OPTIONAL") {

                // A null note leaves Settings unchanged. An empty string "" is not null, so it is
                // still stored.
                if (theParentView.ticketData.valueForNoteOnPurchase != null) {
                    Settings.ValueForNoteOnPurchase = theParentView.ticketData.valueForNoteOnPurchase;
                }

                // An exception here is logged and swallowed, and the method still returns true, so
                // the popup closes.
                try {
                    theParentView.sendStartParking(false);
                } catch (Exception e) {
                    String eMessage = "sendStartParking exception: " + e.Message;
                    GoogleAnalyticsServiceConnect.TrackAppException (eMessage, false);
                    // After a failed send, the parent re-checks whether a session actually
                    // started.
                    if (theParentView is StartParkingView ) {
                        theParentView.checkIfSessionIsStarted ();
                    }

                    
                }
            } else {
                if (theParentView.ticketData.valueForNoteOnPurchase != null) {
                    // For example, text "" has Length 0. It skips the send, sets the placeholder
                    // and returns false.
                    if (theParentView.ticketData.valueForNoteOnPurchase.Length > 0) {
                        Settings.ValueForNoteOnPurchase = theParentView.ticketData.valueForNoteOnPurchase;
                        try {
                            theParentView.sendStartParking(false);
                        } catch (Exception e) {
                            String eMessage = "sendStartParking exception: " + e.Message;
                             GoogleAnalyticsServiceConnect.TrackAppException (eMessage, false);
                            if (theParentView is StartParkingView ) {
                                theParentView.checkIfSessionIsStarted ();
                            }
                            
                        }
                    } else {
                        editor.Placeholder = "Note Required";
                        return false;
                    }
                } else

                {
                    // A note that was never typed (null) is rejected the same way as an empty one.
                    editor.Placeholder = "Note Required";
                    return false;
                }
            }
            return true;
        }
        protected override void OnAppearing(){
            base.OnAppearing();
        }
        protected override void OnDisappearing(){
            base.OnDisappearing();
        }
        protected override bool OnBackButtonPressed(){
            // Return true if you don't want to close this popup page when a back button is pressed
            return true;
        }
        /// <summary>
        /// Unlike the back button, which is blocked above, a tap outside the popup is left to the
        /// base page's handling.
        /// </summary>
        protected override bool OnBackgroundClicked(){

            return base.OnBackgroundClicked();
        }

    }
}
