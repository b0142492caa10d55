/*
 * A page that lists the user's long-term parking tickets and parking permits and offers the
 * actions allowed for each, such as buying or extending parking, paying or extending a permit,
 * cancelling a subscription or asking for a manual review. On appearing it asks RequestSender for
 * a historical summary, then rebuilds a scrollable list of white cards below a fixed header, with
 * the create-parking button re-added last. Every network call shows the header spinner while it
 * waits and hides it afterwards. A static lockedClick flag is set before an action starts and
 * cleared when it is declined, after navigation, or when the list has been reloaded, which keeps a
 * second tap from starting the same action twice. Popup and child pages get this page passed in,
 * and sendOfferingsRequest, sendTicketRequest, sendManualApplicationRequest, closePopUp and
 * getLongTimePurchasedTickets are public, so code outside the page can call them.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

namespace DorneNor.Shared
{
    /// <summary>
    /// Screen for long-term parking. The layout is an AbsoluteLayout that holds one vertical stack:
    /// a header row, then a ScrollView of cards that is replaced on every reload, then the
    /// create-parking button.
    /// </summary>
    public class LongTimeParkingView : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares one lock. It is reset in the constructor
        /// and at the end of each reload, so a reload unblocks actions started anywhere on the
        /// page.
        /// </summary>
        public static Boolean lockedClick;
        public static Boolean zonesLoaded;

        /// <summary>
        /// Set when OnAppearing starts a load and cleared as soon as the summary response arrives,
        /// so a reappearance while a load is still in flight does not start a second one.
        /// </summary>
        bool onAppearingCalled;

        public App app;
        /// <summary>
        /// Sits in the header after emptyButton. Both are 50 units wide, and the two are shown in
        /// turn, so the logo stays centred whether or not a request is running.
        /// </summary>
        private ActivityIndicator activityIndicator = new ActivityIndicator()
        {
            HorizontalOptions = LayoutOptions.End,
            Color = Color.StartParkingButton.ToFormsColor(),
            HeightRequest = 50,
            WidthRequest = 50,
            IsVisible = false

        };

        /// <summary>
        /// Tickets from the latest summary response; replaced on each reload that returns a
        /// non-null ticket list.
        /// </summary>
        List<PurchasedTicket> purchasedTicketsList;
        /// <summary>
        /// Permit entries from the latest summary response. Rendering writes
        /// connectedTicketValidUntil into the first permit of each entry, and the button logic
        /// reads that value afterwards.
        /// </summary>
        public List<RegistrationNumberPermitInformation> registrationNumberPermitInformations;

        ButtonAppCompat menuButton;
        /// <summary>
        /// Has no image and no handler. It stands in the header's right slot so that the header
        /// keeps its symmetry while the spinner is hidden.
        /// </summary>
        ButtonAppCompat emptyButton;
        Image zalreroLogo;
        StackLayout menuStack;
        StackLayout stack;

        StackLayout purchasedTicketsStackLayout;
        AbsoluteLayout absoluteLayout;
        ScrollView purchasedTicketsScrollView;

        SearchBar searchbar;


        /// <summary>
        /// Created at the end of the constructor. OnAppearing runs after construction, so the
        /// sender exists before the first load uses it.
        /// </summary>
        public RequestSender requestSender;

        private ButtonAppCompat createParkingButton;

        /// <summary>
        /// Builds only the fixed frame of the page: the header and the outer layouts. The ticket
        /// list and the create-parking button are added later by getLongTimePurchasedTickets.
        /// </summary>
        public LongTimeParkingView(App app)
        {
            this.app = app;
            // Creating a page clears any lock left by an earlier page instance, because the flag
            // is static.
            lockedClick = false;

            NavigationPage.SetHasNavigationBar(this, false);

            menuStack = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            // The menu button and emptyButton share the same 50x50 size, so the logo with
            // CenterAndExpand sits in the middle of the header.
            menuButton = new ButtonAppCompat(18)
            {
                Image = new FileImageSource() { File = "slideout_black.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
            };
            menuButton.Clicked += OnMenuButtonClicked;


            zalreroLogo = new Image()
            {
                Source = new FileImageSource { File = "zalrero_logo.png" },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };


            menuStack.Children.Add(menuButton);
            menuStack.Children.Add(zalreroLogo);
            menuStack.Children.Add(emptyButton);
            // Added last, hidden at first. activateActivityIndicator shows it and hides
            // emptyButton, so the spinner takes the right slot.
            menuStack.Children.Add(activityIndicator);



            searchbar = new FixedSizeSearchBar(18)
            {
                Placeholder = Localization.search,
                WidthRequest = 400,
                HeightRequest = 50,
                BackgroundColor = Color.White.ToFormsColor(),

            };

            // Main vertical column. The header goes in here now; getLongTimePurchasedTickets
            // appends the list's ScrollView and then the create-parking button.
            stack = new StackLayout()
            {

                
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Background.ToFormsColor()
            };

            stack.Children.Add(menuStack);

            var longTimeParkingsLabel = new Label();
            longTimeParkingsLabel.TextColor = Color.White.ToFormsColor();
            longTimeParkingsLabel.FontSize = 14;
            longTimeParkingsLabel.Margin = new Thickness(10, 10, 10, 10);
            longTimeParkingsLabel.HorizontalTextAlignment = TextAlignment.Center;
            longTimeParkingsLabel.Text = Localization.ongoingParkingsLabel;

            createParkingButton = new ButtonAppCompat(24)
            {
                Text = Localization.createParkingButton,
                Font = Font.SystemFontOfSize(24),
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                WidthRequest = 300,
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = 20,
                Margin = new Thickness(10, 10, 10, 10)
            };

            // Opens the create-parking page; the handler checks and takes the shared lock.
            createParkingButton.Clicked += createParkingButtonClicked;

            absoluteLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // With flags All and bounds (0, 0, 1, 1), all four values are proportional, so the
            // stack fills the whole AbsoluteLayout.
            AbsoluteLayout.SetLayoutFlags(stack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stack,
                new Rectangle(0f, 0f, 1f, 1f));


            absoluteLayout.Children.Add(stack);

            // Reports one page view per page construction, not one per appearance.
            GoogleAnalyticsServiceConnect.TrackAppPage("Long Time Parking View");

            requestSender = new RequestSender();
            Content = absoluteLayout;
        }

        //---------------- TICKET OVERVIEW -----------------

        protected override void OnAppearing()
        {
            // Runs on the first display and on each return from a pushed page, so the list reloads
            // after child pages such as the create-parking view close.
            base.OnAppearing();

            // Skips the load while a previous one still waits for its response, because
            // onAppearingCalled is cleared only once that response arrives.
            if (!onAppearingCalled)
            {
                onAppearingCalled = true;
                waitAfterOnAppearing();
            }
        }

        /// <summary>
        /// async void, so OnAppearing returns at once. Any exception thrown by the later load is
        /// not observed by the caller.
        /// </summary>
        private async void waitAfterOnAppearing()
        {
            // Waits 200 ms after appearance before sending the summary request.
            await Task.Delay(200);
            getLongTimePurchasedTickets();
        }

        /// <summary>
        /// Loads the user's summary and rebuilds the list. The old ScrollView is dropped and a new
        /// one with fresh cards is added, so repeated calls do not stack duplicates. Other actions
        /// on this page call it after they finish to show the new state.
        /// </summary>
        public async void getLongTimePurchasedTickets()
        {
            activateActivityIndicator();

            // The result object is dereferenced below without a null check, so the code expects
            // the sender to return an object with a resultCode.
            AppGetHistoricalSummaryForUserResponse appGetPurchasedTicketsResponse = await requestSender.sendGetHistoricalSummaryForUserRequest();

            stopActivityIndicator();
            // Cleared before the list is rebuilt, so an OnAppearing that fires during the rebuild
            // can already start a new load.
            onAppearingCalled = false;

            // The user id is stored in Settings only when the result code is SUCCESS. Otherwise
            // the stored id is left as it was.
            if (appGetPurchasedTicketsResponse.resultCode.resultCode.Equals(InternalResultCode.SUCCESS))
            {
            Settings.UserId = appGetPurchasedTicketsResponse.userId;
            }
            

            // A new container on each load. Cards are added to it by the two setUp methods below.
            purchasedTicketsStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 10
            };



            // The branches render both tickets and permits when tickets exist, and only permits
            // when tickets are null but permits exist. When both are null, the result code is
            // shown as the alert title and its infoText as the message.
            if (appGetPurchasedTicketsResponse.purchasedTickets != null)
            {
                purchasedTicketsList = appGetPurchasedTicketsResponse.purchasedTickets;
                registrationNumberPermitInformations = appGetPurchasedTicketsResponse.registrationNumberPermitInformations;
                setUpPurchasedTicketsList();
                setUpRegistrationNumberPermitInformations();
            }
            else if (appGetPurchasedTicketsResponse.registrationNumberPermitInformations != null)
            {
                registrationNumberPermitInformations = appGetPurchasedTicketsResponse.registrationNumberPermitInformations;
                setUpRegistrationNumberPermitInformations();
            }
            else
            {
                // Awaited, so the list below is rebuilt only after the user dismisses the alert.
                await DisplayAlert(appGetPurchasedTicketsResponse.resultCode.resultCode, appGetPurchasedTicketsResponse.resultCode.infoText, "OK");
            }

            

            // Removes the previous list so that only one ScrollView is present in the stack.
            if (purchasedTicketsScrollView != null && stack.Children.Contains(purchasedTicketsScrollView))
            {
                stack.Children.Remove(purchasedTicketsScrollView);
            }

            purchasedTicketsScrollView = new ScrollView() { HorizontalOptions = LayoutOptions.FillAndExpand };
            // Zero cards can also mean that lists arrived but every ticket was filtered out by
            // restriction, which also shows the no-tickets label.
            if (purchasedTicketsStackLayout.Children.Count() == 0)
            {
                var noTicketsLabel = new FixedSizeLabel(18)
                {
                    Text = Localization.noTicketsLabel,
                    TextColor = Color.Black.ToFormsColor(),
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 20, 20, 20)
                };

                // When the result code equals the localized error title text, the label shows the
                // server's infoText instead of the no-tickets text.
                if (appGetPurchasedTicketsResponse.resultCode.resultCode.Equals(Localization.errorTitle)) 
                { 
                    noTicketsLabel.Text = appGetPurchasedTicketsResponse.resultCode.infoText; 
                }

                purchasedTicketsStackLayout.Children.Add(noTicketsLabel);
            }
            purchasedTicketsScrollView.Content = purchasedTicketsStackLayout;

            // The new list is appended after the header, which is the only other child left once
            // the old list has been removed.
            stack.Children.Add(purchasedTicketsScrollView);

            // Removing and re-adding the button keeps it as the last child, below the freshly
            // added list.
            if (stack.Children.Contains(createParkingButton))
            {
                stack.Children.Remove(createParkingButton);
            }
            stack.Children.Add(createParkingButton);

            // Releases the shared lock once the list is rebuilt. This is how the
            // confirm-and-request actions below unlock after they call this method.
            lockedClick = false;

        }

        /// <summary>
        /// Closes every popup through Rg.Plugins.Popup when the regular navigation stack is
        /// non-empty. The call is not awaited, so this returns before the animation ends.
        /// </summary>
        public void closePopUp()
        {
            // Checks the page navigation stack, not the popup stack.
            if (Navigation.NavigationStack.Count > 0)
            {
                Navigation.PopAllPopupAsync(true);
            }
        }

        /// <summary>
        /// Fetches offerings for a product type and zone code with the spinner shown. It returns
        /// the response as-is, whatever its result code, and returns null after showing an error
        /// alert when the sender returns null.
        /// </summary>
        public async Task<AppOfferingsResponse> sendOfferingsRequest(String productType, String zoneCode)
        {
            activateActivityIndicator();

            var response = await requestSender.sendOfferingsRequest(productType, zoneCode);

            stopActivityIndicator();

            if (response != null)
            {
                return response;
            }

            await DisplayAlert(Localization.errorTitle, Localization.errorTitle, "OK");
            return null;

        }

        /// <summary>
        /// Builds a ticket request for a permit's vehicle and sends it. Company code and permit id
        /// come from the first entry in permitInformations, which must therefore exist. A non-null
        /// result is returned even when its result code is not SUCCESS, so callers must check it;
        /// null means the sender returned nothing, and an alert has already been shown.
        /// </summary>
        public async Task<PurchaseTicketResult> sendTicketRequest(RegistrationNumberPermitInformation registrationNumberPermitInformation, String orderCode, String parkingTime, Boolean startPaymentSubscription, CompanyAccount companyAccount)
        {
            TicketData ticketData = new TicketData();
            ticketData.registrationNumber = registrationNumberPermitInformation.registrationNumber;
            String companyCode = registrationNumberPermitInformation.permitInformations[0].companyDivisionCode;
            ticketData.orderCode = orderCode;
            ticketData.companyCode = companyCode;
            // Marked as not a session ticket.
            ticketData.session = AppTicketRequest.Session.NO;
            ticketData.parkingTime = parkingTime;
            ticketData.companyAccount = companyAccount;
            ticketData.startPaymentSubscription = startPaymentSubscription;
            // Links the ticket to the permit through the uuid of the first permit.
            ticketData.residentialParkingPermitId = registrationNumberPermitInformation.permitInformations[0].permitId.uuid;

            //Skicka via TicketData
            Boolean fiscal = false;

            activateActivityIndicator();

            // The two trailing arguments are passed as true and 15, the same values purchasePermit
            // uses.
            PurchaseTicketResult ticketResult = await requestSender.sendTicketRequest(ticketData, fiscal, true, 15);

            stopActivityIndicator();

            if (ticketResult != null)
            {
                return ticketResult;
            }
            await DisplayAlert(Localization.errorTitle, Localization.ticketDataMessage, "OK");
            return null;
        }

        /// <summary>
        /// Sends a manual permit application. It returns the response only when its internal result
        /// code is SUCCESS; otherwise it returns null. An alert appears only when no response came
        /// back at all, so callers cannot tell a silent rejection from a failed call by the return
        /// value alone.
        /// </summary>
        public async Task<AppResidentialParkingApplicationResponse> sendManualApplicationRequest(String registrationNumber, String motivationForApproval, String orderCode, String companyDivisionCode)
        {
            
            activateActivityIndicator();

            var response = await requestSender.sendManualApplicationRequest(registrationNumber, motivationForApproval, orderCode, companyDivisionCode);

            stopActivityIndicator();

            if (response != null)
            {

                if (response.internalResultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    return response;
                }

                // A non-success response returns null without any message to the user.
                return null;
                
            }

            await DisplayAlert(Localization.errorTitle, Localization.errorTitle, "OK");
            return null;

        }


        /// <summary>
        /// Adds one card per displayable ticket to purchasedTicketsStackLayout, in the list's
        /// sorted order. Each card shows the registration number, zone, validity window, an
        /// optional payer and a change-registration button.
        /// </summary>
        private void setUpPurchasedTicketsList()
        {

            // Sorts in place with PurchasedTicket's own comparison, which decides the card order.
            // The stored list is reordered too.
            purchasedTicketsList.Sort();
            foreach (PurchasedTicket purchasedTicket in purchasedTicketsList)
            {
                // Tickets with a null restriction are skipped entirely.
                if (purchasedTicket.restriction != null)
                {
                    // Permit tickets, marked REQUIRES_PERMIT or IS_PERMIT, get no card here. Every
                    // other restriction value is shown.
                    if (!purchasedTicket.restriction.Equals(Restriction.REQUIRES_PERMIT) && !purchasedTicket.restriction.Equals(Restriction.IS_PERMIT))
                    {

                        StackLayout registrationLineStackLayout = new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        };



                        var registrationLabel = new Label();

                        registrationLabel.Text = purchasedTicket.registrationNumber;
                        registrationLabel.FontAttributes = FontAttributes.Bold;
                        registrationLabel.TextColor = Color.Black.ToFormsColor();
                        registrationLabel.FontSize = 22;

                        var zoneDescriptionLabel = new Label();
                        zoneDescriptionLabel.Text = Localization.zoneDescriptionLabel + purchasedTicket.zoneDescription;
                        zoneDescriptionLabel.TextColor = Color.Black.ToFormsColor();
                        zoneDescriptionLabel.FontSize = 14;

                        var validFromLabel = new Label();
                        // validFrom is a Unix timestamp. It is converted to a DateTime and then
                        // formatted with the English culture helper.
                        validFromLabel.Text = Localization.validFromLabel + Utils.parseDateTimeToENCulture(Utils.FromUnixTime(purchasedTicket.validFrom));
                        validFromLabel.TextColor = Color.Black.ToFormsColor();
                        validFromLabel.FontSize = 14;

                        var validUntilLabel = new Label();
                        validUntilLabel.Text = Localization.validUntilLabel + Utils.parseDateTimeToENCulture(Utils.FromUnixTime(purchasedTicket.validUntil));
                        validUntilLabel.TextColor = Color.Black.ToFormsColor();
                        validUntilLabel.FontSize = 14;

                        registrationLineStackLayout.Children.Add(registrationLabel);
                        registrationLineStackLayout.Children.Add(zoneDescriptionLabel);
                        registrationLineStackLayout.Children.Add(validFromLabel);
                        registrationLineStackLayout.Children.Add(validUntilLabel);

                        // The payer line appears only when paidByCustomer is set.
                        if (purchasedTicket.paidByCustomer != null)
                        {
                            var paidByCustomerLabel = new Label();
                            paidByCustomerLabel.Text = Localization.paidByLabel + purchasedTicket.paidByCustomer;
                            paidByCustomerLabel.TextColor = Color.Black.ToFormsColor();
                            paidByCustomerLabel.FontSize = 14;
                            registrationLineStackLayout.Children.Add(paidByCustomerLabel);
                        }


                        StackLayout buttonStackLayout = new StackLayout()
                        {
                            Orientation = StackOrientation.Vertical,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        };

                        // Fills the button column; each ticket currently gets a single
                        // change-registration-number button.
                        setupButtonStackLayoutForPurchasedTicket(buttonStackLayout, purchasedTicket);





                        // This local stack hides the stack field, so the card is built separately
                        // and added to the list container, not the main column.
                        var stack = new StackLayout()
                        {
                            Padding = new Thickness(20, 20),
                            BackgroundColor = Color.White.ToFormsColor(),
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                new StackLayout()
                                {
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Spacing = 3,
                                    Children =
                                    {
                                        registrationLineStackLayout,
                                        buttonStackLayout
                                    }
                                }
                            }
                        };


                        purchasedTicketsStackLayout.Children.Add(stack);
                    }
                }
            }

        }

        /// <summary>
        /// Adds one card per vehicle permit entry to purchasedTicketsStackLayout. It reads only
        /// permitInformations[0] of each entry, so every entry must carry at least one permit. The
        /// card is layered in an AbsoluteLayout, with a coloured status badge in the top-right
        /// corner.
        /// </summary>
        private void setUpRegistrationNumberPermitInformations()
        {
            // Sorted in place with RegistrationNumberPermitInformation's own comparison before the
            // cards are built.
            registrationNumberPermitInformations.Sort();
            foreach (RegistrationNumberPermitInformation registrationNumberPermitInformation in registrationNumberPermitInformations)
            {

                StackLayout registrationLineStackLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };



                var registrationLabel = new Label();

                registrationLabel.Text = registrationNumberPermitInformation.registrationNumber;
                registrationLabel.FontAttributes = FontAttributes.Bold;
                registrationLabel.TextColor = Color.Black.ToFormsColor();
                registrationLabel.FontSize = 22;

                registrationLineStackLayout.Children.Add(registrationLabel);



                // Works out the latest end time among the tickets linked to this vehicle. For
                // example, with tickets valid until Monday noon and Friday noon, Friday noon is
                // stored. Each validUntil string is read with DateTime.Parse in the current
                // culture.
                if (registrationNumberPermitInformation.ticketInformations != null && registrationNumberPermitInformation.ticketInformations.Count > 0)
                {
                    var dates = new List<DateTime>();
                    foreach (var ticketInfo in registrationNumberPermitInformation.ticketInformations)
                    {
                        dates.Add(DateTime.Parse(ticketInfo.validUntil));
                    }
                    // The nullable cast lets Max work on DateTime?. The list is non-empty here, so
                    // the result is never null and the cast back below succeeds.
                    DateTime? max = dates.Max(r => (DateTime?)r);
                    // The latest ticket end is written into the model itself. The button rules
                    // later compare it with DateTime.MinValue, the default, to tell whether the
                    // vehicle has a running connected ticket.
                    registrationNumberPermitInformation.permitInformations[0].connectedTicketValidUntil = (DateTime)max;
                }



                // The badge and its label are created here, but their colour and text are set by
                // setupButtonStackLayoutForPermitInformation, and they are styled and placed after
                // that call.
                StackLayout statusStackLayout = new StackLayout();

                var statusLabel = new FixedSizeLabel(16);


                // Company, zone, permit expiry, ticket end and next charge lines each appear only
                // when their value is present, in that order.
                if (registrationNumberPermitInformation.permitInformations[0].companyDescription != null)
                {
                    var companyDescriptionLabel = new Label();
                    companyDescriptionLabel.Text = Localization.companyDescriptionLabel + registrationNumberPermitInformation.permitInformations[0].companyDescription;
                    companyDescriptionLabel.TextColor = Color.Black.ToFormsColor();
                    companyDescriptionLabel.FontSize = 14;
                    registrationLineStackLayout.Children.Add(companyDescriptionLabel);
                }


                if (registrationNumberPermitInformation.permitInformations[0].zoneDescription != null)
                {
                    var zoneDescriptionLabel = new Label();
                    zoneDescriptionLabel.Text = Localization.zoneDescriptionLabel + registrationNumberPermitInformation.permitInformations[0].zoneDescription;
                    zoneDescriptionLabel.TextColor = Color.Black.ToFormsColor();
                    zoneDescriptionLabel.FontSize = 14;
                    registrationLineStackLayout.Children.Add(zoneDescriptionLabel);
                }



                // The permit's validUntil is a string that is parsed before formatting. An
                // unparsable value throws here.
                if (registrationNumberPermitInformation.permitInformations[0].validUntil != null)
                {
                    var validUntilLabel = new Label();
                    validUntilLabel.Text = Localization.validUntilLabelPermit + Utils.parseDateTimeToENCulture(DateTime.Parse(registrationNumberPermitInformation.permitInformations[0].validUntil));
                    validUntilLabel.TextColor = Color.Black.ToFormsColor();
                    validUntilLabel.FontSize = 14;
                    registrationLineStackLayout.Children.Add(validUntilLabel);
                }

                // MinValue means no connected ticket was found above, so this line shows only for
                // vehicles with at least one linked ticket.
                if (registrationNumberPermitInformation.permitInformations[0].connectedTicketValidUntil != DateTime.MinValue)
                {
                    var connectedTicketValidUntilLabel = new Label();
                    connectedTicketValidUntilLabel.Text = Localization.validUntilLabel + Utils.parseDateTimeToENCulture(registrationNumberPermitInformation.permitInformations[0].connectedTicketValidUntil);
                    connectedTicketValidUntilLabel.TextColor = Color.Black.ToFormsColor();
                    connectedTicketValidUntilLabel.FontSize = 14;
                    registrationLineStackLayout.Children.Add(connectedTicketValidUntilLabel);
                }

                // A non-empty nextCharge marks an active subscription. The same test decides
                // whether the cancel-subscription button is shown.
                if (registrationNumberPermitInformation.permitInformations[0].nextCharge != null && registrationNumberPermitInformation.permitInformations[0].nextCharge.Length > 0)
                {
                    var nextCharge = new Label();
                    nextCharge.Text = Localization.parkingNextChargeLabel + Utils.parseDateTimeToENCulture(DateTime.Parse(registrationNumberPermitInformation.permitInformations[0].nextCharge));
                    nextCharge.TextColor = Color.Black.ToFormsColor();
                    nextCharge.FontSize = 14;
                    registrationLineStackLayout.Children.Add(nextCharge);
                }



                StackLayout buttonStackLayout = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 10)
                };

                // Adds the action buttons, sets the badge colour and text, and may append an info
                // line to the label column, all based on the first permit's status.
                setupButtonStackLayoutForPermitInformation(buttonStackLayout, registrationNumberPermitInformation, statusStackLayout, statusLabel, registrationLineStackLayout);



                var stack = new StackLayout()
                {
                    Padding = new Thickness(20, 20),
                    BackgroundColor = Color.White.ToFormsColor(),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                            {
                                new StackLayout()
                                {
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Spacing = 3,
                                    Children =
                                    {
                                        registrationLineStackLayout,
                                        buttonStackLayout
                                    }
                                }
                            }
                };



                // The card fills the AbsoluteLayout so the status badge can be placed on top of
                // it.
                AbsoluteLayout permitInformationLayout = new AbsoluteLayout();

                permitInformationLayout.Children.Add(
                stack,
                    new Rectangle(0, 0, 1, 1),
                    AbsoluteLayoutFlags.All);


                statusLabel.TextColor = Color.Black.ToFormsColor();
                statusLabel.FontAttributes = FontAttributes.Bold;
                statusLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                statusLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

                statusStackLayout.Children.Add(statusLabel);
                // PositionProportional makes (1, 0) mean right edge and top, while the size stays
                // absolute at 115 by 35 units.
                permitInformationLayout.Children.Add(statusStackLayout, new Rectangle(1, 0, 115, 35), AbsoluteLayoutFlags.PositionProportional);

                purchasedTicketsStackLayout.Children.Add(permitInformationLayout);
            }

        }

        /// <summary>
        /// Adds the change-registration-number button for a ticket card. The lambda captures this
        /// ticket, so each button opens its own ticket.
        /// </summary>
        private void setupButtonStackLayoutForPurchasedTicket(StackLayout buttonStackLayout, PurchasedTicket purchasedTicket)
        {
            var changeRegNbrButton = new ButtonAppCompat(14);
            changeRegNbrButton.Text = Localization.changeRegNbrButton;
            styleButton(changeRegNbrButton);
            changeRegNbrButton.Clicked += (a, b) =>
            {
                openChangeRegistrationNumber(purchasedTicket);
            };

            buttonStackLayout.Children.Add(changeRegNbrButton);

        }

        /// <summary>
        /// Chooses the actions and status badge for a permit from permitInformations[0]. The checks
        /// are separate ifs, not else-ifs, so several can match and each adds its own button. The
        /// badge colour and text come from the last matching check. For example, a PAID permit with
        /// a subscription, no connected ticket and an expiry within 30 days gets
        /// cancel-subscription, buy-parking and extend-permit buttons. A status that matches no
        /// check leaves the badge empty. status must not be null, since Equals is called on it.
        /// </summary>
        private void setupButtonStackLayoutForPermitInformation(StackLayout buttonStackLayout,
            RegistrationNumberPermitInformation registrationNumberPermitInformation,
            StackLayout statusStackLayout, FixedSizeLabel statusLabel, StackLayout labelStackLayout)
        {

            // An active subscription, shown by a non-empty nextCharge, offers cancellation
            // regardless of status.
            if (registrationNumberPermitInformation.permitInformations[0].nextCharge != null && registrationNumberPermitInformation.permitInformations[0].nextCharge.Length > 0)
            {
                var cancelSubscriptionButton = new ButtonAppCompat(14);
                cancelSubscriptionButton.Text = Localization.cancelSubscriptionButton;
                styleButton(cancelSubscriptionButton);
                cancelSubscriptionButton.Clicked += (a, b) =>
                {
                    cancelSubscription(registrationNumberPermitInformation);
                };

                buttonStackLayout.Children.Add(cancelSubscriptionButton);
                statusStackLayout.BackgroundColor = Color.GreenStatus.ToFormsColor();
                statusLabel.Text = Localization.statusLabel;
            }

            // Paid permit without a running connected ticket: offers buying parking through the
            // popup in new-parking mode.
            if (registrationNumberPermitInformation.permitInformations[0].connectedTicketValidUntil == DateTime.MinValue && registrationNumberPermitInformation.permitInformations[0].status.Equals("PAID"))
            {
                var buyParkingButton = new ButtonAppCompat(14);
                buyParkingButton.Text = Localization.createParkingButton;
                styleButton(buyParkingButton);
                buyParkingButton.Clicked += (a, b) =>
                {
                    purchaseParkingForPermit(registrationNumberPermitInformation, false);
                };

                buttonStackLayout.Children.Add(buyParkingButton);
                statusStackLayout.BackgroundColor = Color.GreenStatus.ToFormsColor();
                statusLabel.Text = Localization.statusLabel;


            }

            // Paid permit with a running ticket and no subscription: offers extending that parking
            // through the same popup in extend mode. With a subscription present, this button is
            // not shown.
            if (registrationNumberPermitInformation.permitInformations[0].connectedTicketValidUntil != DateTime.MinValue
                && registrationNumberPermitInformation.permitInformations[0].subscriptionId == null
                && registrationNumberPermitInformation.permitInformations[0].status.Equals("PAID"))
            {
                var buyParkingButton = new ButtonAppCompat(14);
                buyParkingButton.Text = Localization.extendPermitParkingButton;
                styleButton(buyParkingButton);
                buyParkingButton.Clicked += (a, b) =>
                {
                    purchaseParkingForPermit(registrationNumberPermitInformation, true);
                };

                buttonStackLayout.Children.Add(buyParkingButton);
                statusStackLayout.BackgroundColor = Color.GreenStatus.ToFormsColor();
                statusLabel.Text = Localization.statusLabel;
            }


            // Paid permit whose expiry is less than 30 days away, or already past, offers an
            // extension, which is paid through purchasePermit.
            if (registrationNumberPermitInformation.permitInformations[0].status.Equals("PAID") && registrationNumberPermitInformation.permitInformations[0].validUntil != null && dateWithin30Days(registrationNumberPermitInformation.permitInformations[0].validUntil))
            {
                var extendPermitButton = new ButtonAppCompat(14);
                extendPermitButton.Text = Localization.extendPermitButton;
                styleButton(extendPermitButton);
                extendPermitButton.Clicked += (a, b) =>
                {
                    purchasePermit(registrationNumberPermitInformation, true);
                };

                buttonStackLayout.Children.Add(extendPermitButton);
                statusStackLayout.BackgroundColor = Color.GreenStatus.ToFormsColor();
                statusLabel.Text = Localization.statusLabel;
            }

            // Approved but not yet paid, which means no validUntil yet: offers paying the permit
            // and adds an info line.
            if (registrationNumberPermitInformation.permitInformations[0].status.Equals("APPROVED") && registrationNumberPermitInformation.permitInformations[0].validUntil == null)
            {
                var payPermitButton = new ButtonAppCompat(14);
                payPermitButton.Text = Localization.payPermitButton;
                styleButton(payPermitButton);
                payPermitButton.Clicked += (a, b) =>
                {
                    purchasePermit(registrationNumberPermitInformation, false);
                };

                buttonStackLayout.Children.Add(payPermitButton);
                statusStackLayout.BackgroundColor = Color.GreenStatus.ToFormsColor();
                statusLabel.Text = Localization.statusLabel;

                var infoLabel = new Label();
                infoLabel.Text = Localization.infoLabelGodkant;
                infoLabel.TextColor = Color.Black.ToFormsColor();
                infoLabel.FontSize = 14;
                labelStackLayout.Children.Add(infoLabel);
            }


            // Automatic denial: offers a manual application through a popup and marks the badge
            // blue.
            if (registrationNumberPermitInformation.permitInformations[0].status.Equals("AUTO_DENIED"))
            {
                var manualApplicationButton = new ButtonAppCompat(14);
                manualApplicationButton.Text = Localization.manualApplicationButton;
                styleButton(manualApplicationButton);
                manualApplicationButton.Clicked += (a, b) =>
                {
                    openHandleManualApplication(registrationNumberPermitInformation);
                };

                buttonStackLayout.Children.Add(manualApplicationButton);
                statusStackLayout.BackgroundColor = Color.BlueStatus.ToFormsColor();
                statusLabel.Text = Localization.statusLabeAnsok;

                var infoLabel = new Label();
                infoLabel.Text = Localization.infoLabelTillstand;
                infoLabel.TextColor = Color.Black.ToFormsColor();
                infoLabel.FontSize = 14;
                labelStackLayout.Children.Add(infoLabel);
            }


            // Pending review: no buttons, a yellow badge and a waiting note.
            if (registrationNumberPermitInformation.permitInformations[0].status.Equals("PENDING"))
            {
                statusStackLayout.BackgroundColor = Color.YellowStatus.ToFormsColor();
                statusLabel.Text = Localization.pleaseWait;

                var infoLabel = new Label();
                infoLabel.Text = Localization.infoLabelVantar;
                infoLabel.TextColor = Color.Black.ToFormsColor();
                infoLabel.FontSize = 14;
                labelStackLayout.Children.Add(infoLabel);
            }

            // MANUALLY_DENIED and BLOCKED both show a red declined badge, with different
            // explanation texts.
            if (registrationNumberPermitInformation.permitInformations[0].status.Equals("MANUALLY_DENIED"))
            {
                statusStackLayout.BackgroundColor = Color.RedStatus.ToFormsColor();
                statusLabel.Text = Localization.declined;

                var infoLabel = new Label();
                infoLabel.Text = Localization.declinedPermit;
                infoLabel.TextColor = Color.Black.ToFormsColor();
                infoLabel.FontSize = 14;
                labelStackLayout.Children.Add(infoLabel);
            }

            if (registrationNumberPermitInformation.permitInformations[0].status.Equals("BLOCKED"))
            {
                statusStackLayout.BackgroundColor = Color.RedStatus.ToFormsColor();
                statusLabel.Text = Localization.declined;

                var infoLabel = new Label();
                infoLabel.Text = Localization.declinedClass;
                infoLabel.TextColor = Color.Black.ToFormsColor();
                infoLabel.FontSize = 14;
                labelStackLayout.Children.Add(infoLabel);
            }
        }


        /// <summary>
        /// Shared look for card action buttons: dark grey, white text, height 40, rounded and
        /// stretched to the card width.
        /// </summary>
        private void styleButton(ButtonAppCompat button)
        {
            button.BackgroundColor = Color.DarkGrayButton.ToFormsColor();
            button.TextColor = Color.White.ToFormsColor();
            button.HeightRequest = 40;
            button.HorizontalOptions = LayoutOptions.FillAndExpand;
            button.CornerRadius = 20;
        }

        /// <summary>
        /// Returns true when the date is earlier than 30 days from now, which also covers dates
        /// already past. For example, an expiry 10 days ahead or 5 days ago gives true, and one 45
        /// days ahead gives false. The string is parsed with the current culture and local time,
        /// and bad input throws.
        /// </summary>
        private Boolean dateWithin30Days(String date)
        {
            var date30days = DateTime.Now.AddDays(30);

            var validUntilDate = DateTime.Parse(date);

            if (validUntilDate < date30days)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pops the navigation stack back to its root page.
        /// </summary>
        private async void goBack()
        {
            await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Asks for confirmation, then cancels the subscription tied to the first permit's uuid and
        /// reports the outcome. After a request the lock is released by the reload; if the user
        /// declines, it is released directly.
        /// </summary>
        private async void cancelSubscription(RegistrationNumberPermitInformation registrationNumberPermitInformation)
        {

            // A tap while another action holds the shared lock is ignored without feedback.
            if (!lockedClick)
            {
                lockedClick = true;
                Boolean confirmation = await DisplayAlert(Localization.cancelSubscriptionButton, Localization.cancelSubMessage + registrationNumberPermitInformation.registrationNumber, Localization.yes, Localization.no);

                if (confirmation)
                {
                    activateActivityIndicator();

                    // The result object is dereferenced below, so a null result code would throw.
                    InternalResultCode resultCode = await requestSender.sendSubscriptionCancelRequest(registrationNumberPermitInformation.permitInformations[0].permitId.uuid);

                    stopActivityIndicator();

                    if (resultCode.resultCode.Equals(InternalResultCode.SUCCESS))
                    {
                         await DisplayAlert(Localization.internalResultCodeTitle, Localization.internalResultCodeMessage, "OK");
                    }
                    else
                    {
                        await DisplayAlert(Localization.errorTitle, resultCode.infoText, "OK");
                    }

                    // The reload runs after either outcome and clears lockedClick at its end.
                    getLongTimePurchasedTickets();
                } else
                {
                    lockedClick = false;
                }
            }
        }

        /// <summary>
        /// Opens the buy or extend parking popup without taking the lock. The popup receives this
        /// page and the extend flag, and it can call this page's public request methods.
        /// </summary>
        private async void purchaseParkingForPermit(RegistrationNumberPermitInformation registrationNumberPermitInformation, Boolean extendParking)
        {
            var popupPage = new PurchaseParkingForPermitPopUpPage(registrationNumberPermitInformation, this, extendParking);
            await Navigation.PushPopupAsync(popupPage);
        }

        /// <summary>
        /// Pays for a permit, or extends it when extendParking is true, after a confirmation that
        /// shows the price text. The order code and company code come from permitInformations[0].
        /// Unlike sendTicketRequest, no parking time, company account or permit id is set.
        /// </summary>
        private async void purchasePermit(RegistrationNumberPermitInformation registrationNumberPermitInformation, Boolean extendParking)
        {

            if (!lockedClick)
            {
                lockedClick = true;
                // The confirmation message is the localized prefix, then the registration number,
                // then the localized price text.
                Boolean confirmation = await DisplayAlert(Localization.payPermitButton, Localization.payPermitButtonMessage + registrationNumberPermitInformation.registrationNumber + Localization.price1, Localization.yes, Localization.no);

                if (confirmation)
                {
                    TicketData ticketData = new TicketData();
                    ticketData.registrationNumber = registrationNumberPermitInformation.registrationNumber;
                    String orderCode = registrationNumberPermitInformation.permitInformations[0].orderCode;
                    String companyCode = registrationNumberPermitInformation.permitInformations[0].companyDivisionCode;
                    ticketData.orderCode = orderCode;
                    ticketData.companyCode = companyCode;
                    ticketData.session = AppTicketRequest.Session.NO;


                    Boolean fiscal = false;

                    //Skicka via TicketData

                    activateActivityIndicator();

                    // Sent with the same fiscal flag and trailing arguments as sendTicketRequest.
                    PurchaseTicketResult ticketResult = await requestSender.sendTicketRequest(ticketData, fiscal, true, 15);
                    if (ticketResult != null)
                    {

                        if (ticketResult.resultCode.resultCode.Equals(InternalResultCode.SUCCESS))
                        {

                            

                            // An extension for a vehicle that has a subscription also updates that
                            // subscription after the ticket succeeds. Every other success only
                            // shows the paid message.
                            if (extendParking && registrationNumberPermitInformation.permitInformations[0].subscriptionId != null)
                            {
                                var updateSubscriptionResult = await requestSender.sendSubscriptionUpdateRequest(registrationNumberPermitInformation.permitInformations[0].permitId.uuid);

                                stopActivityIndicator();

                                if (updateSubscriptionResult.resultCode.Equals(InternalResultCode.SUCCESS))
                                {
                                    await DisplayAlert(Localization.internalResultCodeSuccessTitle, Localization.internalResultCodeSuccessMessage, "OK");
                                }
                                else
                                {
                                    await DisplayAlert(Localization.errorTitle, Localization.ticketDataMessage, "OK");
                                }

                            }
                            else
                            {

                                stopActivityIndicator();
                                
                                await DisplayAlert(Localization.PaidTitle, Localization.PaidMessage, "OK");
                            }
                           
                        }
                        else
                        {
                            stopActivityIndicator();
                            await DisplayAlert(Localization.errorTitle, ticketResult.resultCode.infoText, "OK");

                        }
                    }

                    // Reloads after any confirmed attempt, whatever the result. The reload also
                    // releases the lock taken above.
                    getLongTimePurchasedTickets();
                }
                else
                {
                    // Declining releases the lock at once, since no reload follows.
                    lockedClick = false;
                }
            }

        }

        /// <summary>
        /// Opens the change-registration page for a ticket. The lock guards only the push and is
        /// released once the page is shown, not when it closes.
        /// </summary>
        private async void openChangeRegistrationNumber(PurchasedTicket purchasedTicket)
        {
            
            if (!lockedClick)
            {
                lockedClick = true;
                LongTimeCarView view = new LongTimeCarView(this, purchasedTicket);
                await Navigation.PushAsync(view);
                lockedClick = false;
            }
        }

        /// <summary>
        /// Opens the manual application popup without taking the lock. The popup receives this page
        /// so it can call sendManualApplicationRequest.
        /// </summary>
        private async void openHandleManualApplication(RegistrationNumberPermitInformation registrationNumberPermitInformation)
        {
            var popupPage = new ManualPermitPopUpPage(registrationNumberPermitInformation, this);
            await Navigation.PushPopupAsync(popupPage);
        }




        //-------------- FUNCTIONS-------------------
        private async void createParkingButtonClicked(object sender, EventArgs e)
        {
            // Same lock pattern as openChangeRegistrationNumber: held only while the new page is
            // being pushed.
            if (!lockedClick)
            {
                // Cleared so that OnAppearing reloads the list when the user returns from the
                // create-parking page.
                onAppearingCalled = false;
                lockedClick = true;
                await Navigation.PushAsync(new LongTimeCreateParkingView(this));
                lockedClick = false;
            }




        }



        /// <summary>
        /// Opens the menu page with the shared App instance. It does not check or take the lock.
        /// </summary>
        private async void OnMenuButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MenuPage(app));
        }

        /// <summary>
        /// Public so that other pages or popups can push a popup over this page.
        /// </summary>
        public async void pushPopupAsync(Rg.Plugins.Popup.Pages.PopupPage popupPage)
        {
            await Navigation.PushPopupAsync(popupPage);
        }

        /// <summary>
        /// Shows the spinner and hides emptyButton, so the spinner takes its header slot;
        /// stopActivityIndicator reverses both.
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
