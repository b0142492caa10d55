/*
 * Builds a confirmation popup whose title, rows and confirm text come from the view model, with a
 * cancel button below. Every way out (confirm, cancel, back, tapping outside) goes through answer.
 * It lets only the first one through, removes the popup and then calls the model's Confirm or
 * Close.
 */
using System.Collections.Generic;
using DorneNor.Shared.Standard;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Asks the user to confirm a start: shows the view model's rows, and closes with its
    /// OnConfirmClick on the start button or its OnCloseClick on cancel, back or a tap outside.
    /// </summary>
    public class StartParkingInfoPopup : PopupPage
    {
        StartParkingInfoViewModel model;

        /// <summary>
        /// Never reset, so the model gets exactly one Confirm or Close for the life of this popup.
        /// </summary>
        bool answered = false;

        public StartParkingInfoPopup(StartParkingInfoViewModel model)
        {
            this.model = model;

            var mainStack = new StackLayout
            {
                Margin = 20,
                Padding = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White.ToFormsColor()
            };

            mainStack.Children.Add(new FixedSizeLabel(18)
            {
                TextColor = Color.Black.ToFormsColor(),
                Text = model.Title,
                FontAttributes = FontAttributes.Bold
            });

            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            int row = 0;
            // One grid row per pair, in the order model.Rows enumerates them: the key goes in
            // column 0 and the value in column 1.
            foreach (KeyValuePair<string, string> item in model.Rows)
            {
                grid.Children.Add(new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), Text = item.Key }, 0, row);
                grid.Children.Add(new FixedSizeLabel(15) { TextColor = Color.Black.ToFormsColor(), Text = item.Value }, 1, row);
                row++;
            }
            mainStack.Children.Add(grid);

            mainStack.Children.Add(button(model.ConfirmButtonText, Color.StartParkingButton, true));
            mainStack.Children.Add(button(Localization.Cancel, Color.DarkGrayButton, false));
            Content = mainStack;
        }

        private ButtonAppCompat button(string text, Color color, bool confirms)
        {
            var button = new ButtonAppCompat(16)
            {
                TextColor = Color.White.ToFormsColor(),
                BackgroundColor = color.ToFormsColor(),
                Text = text,
                HeightRequest = 40,
                CornerRadius = 20
            };
            // The flag picks Confirm for the start button and Close for cancel.
            button.Clicked += (s, e) => answer(confirms);
            return button;
        }

        private async void answer(bool confirmed)
        {
            if (answered)
            {
                return;
            }
            answered = true;

            // The popup is removed before the model is told, so whatever the model does next runs
            // after the popup has left.
            await PopupNavigation.Instance.PopAsync(true);
            if (confirmed)
            {
                model.Confirm();
            }
            else
            {
                model.Close();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            answer(false);
            // Returning true stops the default back handling; answer does the closing.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            answer(false);
            // Returning false leaves the closing to the PopAsync in answer.
            return false;
        }
    }
}
