/*
 * Builds a page with a close button, a title, a label shown when there is no history, and a list
 * of past parkings, all bound to a HistoryViewModel. Tapping a row opens that PaidParking in
 * InfoTicketPopup, and Close pops this modal page. On every appearance after the first, the page
 * reloads the list through Model.Init and shows any error in an alert. One lockButtons flag covers
 * both tap and close, so a second tap is ignored while a navigation is being awaited.
 */
using System;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Lists the user's past parkings and charges; a tapped row opens its ticket in
    /// InfoTicketPopup. Shown modally and kept by App, so it reloads the list each time it
    /// appears again.
    /// </summary>
    public class HistoryScreen : ContentPage
    {
        /// <summary>
        /// Used as BindingContext and as the list's ItemsSource, so the list and the empty label
        /// follow what Init puts into it.
        /// </summary>
        HistoryViewModel Model;

        /// <summary>
        /// False until the first OnAppearing has run, which makes that first appearance skip the
        /// reload.
        /// </summary>
        bool hasAppeared = false;
        bool lockButtons = false;

        public HistoryScreen(HistoryViewModel model)
        {
            Model = model;
            BindingContext = Model;
            BackgroundColor = Color.White.ToFormsColor();

            var closeButton = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = Color.DarkGrayButton.ToFormsColor(),
                Text = Localization.close,
                HorizontalOptions = LayoutOptions.Start
            };
            closeButton.Clicked += OnCloseClicked;

            var titleLabel = new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = Localization.History,
                FontAttributes = FontAttributes.Bold
            };

            var emptyLabel = new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), Text = Localization.noTicketsLabel };
            // IsEmpty is computed, so this label updates only when the view model raises
            // PropertyChanged for it, as Init does after refilling.
            emptyLabel.SetBinding(IsVisibleProperty, "IsEmpty");

            // ItemsSource is the view model's own observable collection, so the Clear and Add
            // calls in Init redraw the rows without reassigning it.
            var listView = new ListView
            {
                HasUnevenRows = true,
                ItemsSource = Model.HistoryList,
                ItemTemplate = new DataTemplate(() =>
                {
                    var stack = new StackLayout { Padding = new Thickness(10, 5) };
                    stack.Children.Add(boundLabel("LocalizedTitle", null, FontAttributes.Bold));
                    stack.Children.Add(boundLabel("Zone", null));
                    // The {0} placeholder takes the bound value, so each row reads as the
                    // localized prefix followed by the time.
                    stack.Children.Add(boundLabel("ValidFromParsed", Localization.from + " {0}"));
                    stack.Children.Add(boundLabel("ValidUntilParsed", Localization.to + " {0}"));
                    // A Price of 25 is shown as "25 SEK".
                    stack.Children.Add(boundLabel("Price", "{0} SEK"));
                    return new ViewCell { View = stack };
                })
            };
            listView.ItemTapped += OnItemTapped;

            Content = new StackLayout
            {
                Padding = 10,
                Children = { closeButton, titleLabel, emptyLabel, listView }
            };
        }

        /// <summary>
        /// Makes a row label bound to one property of the row's item; a null format shows the value
        /// as it is.
        /// </summary>
        private static Label boundLabel(string path, string format, FontAttributes attributes = FontAttributes.None)
        {
            var label = new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), FontAttributes = attributes };
            label.SetBinding(Label.TextProperty, path, stringFormat: format);
            return label;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // App loads the list before the first showing.
            if (hasAppeared)
            {
                try
                {
                    await Model.Init();
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Localization.errorTitle, ex.Message, "OK");
                }
            }
            // Set after the reload check, so it is false only during the very first appearance.
            hasAppeared = true;
        }

        /// <summary>
        /// The selection is cleared at once so the row is not left highlighted and the same row can
        /// be tapped again.
        /// </summary>
        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            if (!lockButtons && e.Item is PaidParking parking)
            {
                // Set before the await and cleared after it, so taps made while the push runs are
                // dropped.
                lockButtons = true;
                await PopupNavigation.Instance.PushAsync(new InfoTicketPopup(parking));
                lockButtons = false;
            }
        }

        private async void OnCloseClicked(object sender, EventArgs e)
        {
            if (!lockButtons)
            {
                lockButtons = true;
                await Navigation.PopModalAsync();
                lockButtons = false;
            }
        }
    }
}
