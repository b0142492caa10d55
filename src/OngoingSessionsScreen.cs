/*
 * Shows the user's ongoing parking sessions as a scrollable list of cards, and lets them start a
 * new parking, stop a session or open its details. Each time the page appears it asks the server
 * for all ongoing sessions and rebuilds one card per session. A card's stop and details actions
 * come back through events on the shared UIElements instance, and are turned into a TicketData for
 * the parent StartParkingView. After each action the page pops the navigation stack back to the
 * root page.
 */
using System;
using DorneNor.Shared.Standard;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Plugin.XamJam.Screen;

namespace DorneNor.Shared
{
    public class OngoingSessionsScreen : ContentPage
    {
        private Grid contentGrid;
        private RequestSender requestSender;
        ListOfOngoingSessionInfoResponse ongoingSessionsList;
        bool viewInteractionEnabled;
        /// <summary>
        /// Set only when the constructor receives a StartParkingView, and null otherwise. With
        /// null, the new-parking, stop and details handlers do nothing, and only the back button
        /// still navigates.
        /// </summary>
        private object theParentView;
        private UIElements uiElements;
        /// <summary>
        /// Session count from the last accepted server response, passed to the parent with every
        /// action. It stays 0 until a response with a non-null list arrives.
        /// </summary>
        private int ongoingSessionsCount;
        private ActivityIndicator activityIndicator;
        /// <summary>
        /// Invisible 50-wide placeholder that holds the trailing slot of the top bar while the
        /// activity indicator is hidden. The start and stop helpers below swap the two, so only one
        /// is visible at a time.
        /// </summary>
        private ButtonAppCompat emptyButton;
        private double screenWidth;
        private double screenHeight;

        public OngoingSessionsScreen(object parentScreen) {

            requestSender = new RequestSender();
            viewInteractionEnabled = true;
            uiElements = new UIElements();
            activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.End,
                Color = Color.StartParkingButton.ToFormsColor(),
                HeightRequest = 50,
                WidthRequest = 50,
                IsVisible = false
            };
            emptyButton = new ButtonAppCompat(18)
            {
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };

            // The device width drives the fixed grid column width below, so card width is set once
            // and not recomputed if the size changes later.
            screenWidth = CrossScreen.Current.Size.Width;
            screenHeight = CrossScreen.Current.Size.Height;

            NavigationPage.SetHasNavigationBar(this, false);

            if (parentScreen is StartParkingView) {
                theParentView = parentScreen as StartParkingView;
            }

            StackLayout topBar = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White.ToFormsColor(),
                HeightRequest = 50,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            ButtonAppCompat backButton = new ButtonAppCompat(18)
            {
                ImageSource = new FileImageSource { File = "ic_arrow_back_black_24dp.png" },
                HeightRequest = 50,
                WidthRequest = 50,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };
            backButton.Clicked += OnBackButtonClicked;
            var logoImage = new Image
            {
                Source = new FileImageSource
                {
                    File = "zalrero_logo.png"
                },
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            topBar.Children.Add(backButton);
            topBar.Children.Add(logoImage);
            topBar.Children.Add(emptyButton);
            topBar.Children.Add(activityIndicator);

            StackLayout containerArea = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Background.ToFormsColor(),
                Spacing = 0
            };
            // The single column is the screen width minus the 10-unit margin on each side. For
            // example, a 360-wide screen gives a 340-wide column.
            contentGrid = new Grid
            {
                ColumnDefinitions = {
                        new ColumnDefinition { Width = (GridLength)(screenWidth - 20) },
                    },
                Margin = new Thickness(10, 10, 10, 10),
                RowSpacing = 10,
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };
            contentGrid.WidthRequest = screenWidth - 20;
            containerArea.Children.Add(contentGrid);
            ScrollView scrollArea = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = containerArea
            };
            Button startParkingButton = new Button
            {
                Text = Localization.CreateNewParking,
                WidthRequest = 300,
                HeightRequest = 50,
                BackgroundColor = Color.StartParkingButton.ToFormsColor(),
                CornerRadius = 25,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Xamarin.Forms.Color.White,
                Margin = new Thickness(0, 10, 0, 10),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            startParkingButton.Clicked += async (object sender, EventArgs ea) => {
                if (theParentView is StartParkingView) {
                    // Clears the stored started-session flag before the parent is told to prepare
                    // a new session, and only then returns to the root page.
                    Settings.SessionStarted = false;
                    ((StartParkingView)theParentView).prepareForNewSession(true, ongoingSessionsCount);
                    await Navigation.PopToRootAsync();
                }
            };

            Label ongoingParkings =
                new Label
                {
                    Text = Localization.ongoingParkingsLabel,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 10, 0, 10)
                };

            StackLayout containerAreaMain = new StackLayout();
            containerAreaMain.BackgroundColor = Color.Background.ToFormsColor();
            containerAreaMain.Children.Add(topBar);
            containerAreaMain.Children.Add(ongoingParkings);
            containerAreaMain.Children.Add(scrollArea);
            containerAreaMain.Children.Add(startParkingButton);
            Content = containerAreaMain;

            // DisplayAlert returns true for its third argument's button, which here is labelled
            // Cancel. So answer is false when the user presses the OK-labelled button, and only
            // that choice stops the session.
            uiElements.StopSessionDelegateEvent += async (OngoingSessionInfoForAllSessions sessionInfo) => {
                if (theParentView is StartParkingView) {
                    bool answer = await DisplayAlert(Localization.StopParkingTitle,
                          Localization.StopParkingDescription + " " +sessionInfo.registrationNumber, Localization.Cancel, Localization.OK);
                    if (!answer) {
                        ((StartParkingView)theParentView).stopSessionForRegistrationNumber(
                            getTicketData(sessionInfo), ongoingSessionsCount);
                        await Navigation.PopToRootAsync();
                    }
                }    
            };

            // Builds the same TicketData as the stop path, with session set to STOP, but asks the
            // parent to show the session instead of stopping it.
            uiElements.SessionDetailsDelegateEvent += async (OngoingSessionInfoForAllSessions sessionInfo) =>
            {
                if (theParentView is StartParkingView) {
                    ((StartParkingView)theParentView).showSessionForRegistrationNumber(getTicketData(sessionInfo), ongoingSessionsCount);
                    await Navigation.PopToRootAsync();
                }
            };
        }

        protected override void OnAppearing() {

            // getOngoingSessionsList is async void, so base.OnAppearing runs before the request
            // finishes. The list is reloaded every time the page appears, including on return from
            // another page.
            getOngoingSessionsList();

            base.OnAppearing();
        }

        /// <summary>
        /// Rebuilds the card grid only when the result code equals APP_INFO_RESPONSE and the list
        /// is non-null. In any other case the previous cards and count stay as they were. A
        /// successful empty list clears the grid and sets the count to 0.
        /// </summary>
        public async void getOngoingSessionsList() {
            viewInteractionEnabled = false;
            activityIndicatorStartActivity();
            int i = 0;

            ongoingSessionsList = await requestSender.sendOngoingSessionInfoRequestForAllRegNumbers(false);
            if (ongoingSessionsList.internalResultCode.resultCode.Equals(InternalResultCode.APP_INFO_RESPONSE)) {
                if (ongoingSessionsList.ongoingSessions != null) {
                    ongoingSessionsCount = ongoingSessionsList.ongoingSessions.Count;
                    // Children and row definitions are both cleared so the row indices restart at
                    // 0. Without this, a reload would stack new cards under the old ones.
                    contentGrid.Children.Clear();
                    contentGrid.RowDefinitions.Clear();
                    if (ongoingSessionsCount != 0) {
                        foreach (OngoingSessionInfoForAllSessions sessionInfo in ongoingSessionsList.ongoingSessions) {
                            // Each row is 220 high, which holds a card of 60 + 100 + 50 = 210. For
                            // example, three sessions give rows 0, 1 and 2, each 220 high, with 10
                            // of RowSpacing between them.
                            contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)220 });
                            contentGrid.Children.Add(gridRowLayout(sessionInfo), 0, i);
                            i++;
                        }
                    }
                }
            }
            // Reached on both accepted and rejected responses, so the spinner is hidden either
            // way. This is not reached if the awaited request throws.
            activityIndicatorStopActivity();
            viewInteractionEnabled = true;
        }

        /// <summary>
        /// Stacks the header, content and bottom views built by the shared UIElements for one
        /// session into three fixed-height rows. The bottom view's actions are then reported
        /// through the UIElements events wired in the constructor.
        /// </summary>
        public Grid gridRowLayout(OngoingSessionInfoForAllSessions sessionInfo)
        {
            Grid cardView = new Grid {
                RowDefinitions =
                    {
                        new RowDefinition { Height = (GridLength)60 },
                        new RowDefinition { Height = (GridLength)100 },
                        new RowDefinition { Height = (GridLength)50 },
                    },
                BackgroundColor = Xamarin.Forms.Color.Transparent
            };
            cardView.Children.Add(uiElements.headerView(sessionInfo), 0, 0);
            cardView.Children.Add(uiElements.cardContent(sessionInfo), 0, 1);
            cardView.Children.Add(uiElements.bottomGrid(sessionInfo), 0, 2);


            return cardView;
        }

        /// <summary>
        /// Sets the parent's shouldCheckForStartedSession flag before popping to the root page. The
        /// pop happens whatever the parent type is.
        /// </summary>
        async void OnBackButtonClicked(object sender, EventArgs e ) { 
            if (theParentView is StartParkingView) {
                ((StartParkingView)theParentView).shouldCheckForStartedSession = true;
            }
            await Navigation.PopToRootAsync();
        }

        private void activityIndicatorStartActivity() {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            emptyButton.IsVisible = false;
        }
        private void activityIndicatorStopActivity() {
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            emptyButton.IsVisible = true;
        }

        /// <summary>
        /// Copies the session's fields into a new TicketData with session set to STOP. zoneCode
        /// goes into orderCode and merchantCode into companyCode. The stop path and the details
        /// path both use this method.
        /// </summary>
        private TicketData getTicketData(OngoingSessionInfoForAllSessions sessionInfo) {
            TicketData ticketData = new TicketData();
            ticketData.registrationNumber = sessionInfo.registrationNumber;
            ticketData.session = AppTicketRequest.Session.STOP;
            ticketData.orderCode = sessionInfo.zoneCode;
            ticketData.companyCode = sessionInfo.merchantCode;
            ticketData.startDate = sessionInfo.startDate;
            ticketData.endDate = sessionInfo.endDate;
            ticketData.price = sessionInfo.price;
            return ticketData;
        }
    }
}
