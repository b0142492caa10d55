/*
 * Builds the side menu's pieces through static factory methods: a one-unit separator line and a
 * set of labelled rows, all bold, size 20 and in the BlueItem colour. The terms and customer
 * service rows are horizontal, with an external-link icon pushed to the right end; the FAQ row
 * uses the same horizontal layout but holds only its label. The support, settings, payments and
 * history rows are vertical and have smaller side padding. Each call returns new views, since a
 * Xamarin.Forms view can have only one parent.
 */
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http;
using System.Drawing;
using DorneNor.Shared.Helpers;
using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    public class MenuDrawer : SideBarPage
    {
        public static BoxView GetItemSeparator()
        {
            var separator = new BoxView();
            separator.HeightRequest = 1;
            separator.Margin = 0;
            separator.Color = Color.BlueItem.ToFormsColor();
            return separator;
        }

        public static StackLayout GetTermsSL()
        {
            var sl = new StackLayout();
            // Thickness(50, 20) gives 50 on the left and right and 20 on the top and bottom.
            sl.Padding = new Thickness(50, 20);
            sl.Orientation = StackOrientation.Horizontal;
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            // StartAndExpand lets the label take the leftover width, which pushes the End-aligned
            // icon to the right edge of the row.
            sl.Children.Add(new Label
            {
                Text = Localization.termsButton,
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            // The top padding of 5 shifts the icon 5 units down relative to the label.
            sl.Children.Add(new FontAwesomeIcon(FontAwesomeIcon.Icon.ExternalUrl)
            {
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.End
            });
            return sl;
        }
        /// <summary>
        /// Same padding and horizontal layout as the terms row, but no icon is added, so the label
        /// stands alone.
        /// </summary>
        public static StackLayout GetFaqSL()
        {
            var sl = new StackLayout();
            sl.Padding = new Thickness(50, 20);
            sl.Orientation = StackOrientation.Horizontal;
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl.Children.Add(new Label
            {
                Text = Localization.Faq,
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });

            return sl;
        }
        /// <summary>
        /// Same layout as GetTermsSL, label plus external-link icon; only the label text differs.
        /// </summary>
        public static StackLayout GetCustomerServiceSL()
        {
            var sl = new StackLayout();
            sl.Padding = new Thickness(50, 20);
            sl.Orientation = StackOrientation.Horizontal;
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl.Children.Add(new Label
            {
                Text = Localization.CustomerService,
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            sl.Children.Add(new FontAwesomeIcon(FontAwesomeIcon.Icon.ExternalUrl)
            {
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                Padding = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.End
            });
            return sl;
        }

        /// <summary>
        /// Keeps the default vertical orientation and uses a side padding of 25, half that of the
        /// horizontal rows; the label is the only child.
        /// </summary>
        public static StackLayout GetSupportSL()
        {
            var sl = new StackLayout();
            sl.Padding = new Thickness(25, 20);
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl.Children.Add(new Label
            {
                Text = Localization.Support,
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            return sl;
        }

        /// <summary>
        /// Same shape as GetSupportSL, with the settings label.
        /// </summary>
        public static StackLayout GetSettingsSL()
        {
            var sl = new StackLayout();
            sl.Padding = new Thickness(25, 20);
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl.Children.Add(new Label
            {
                Text = Localization.Settings,
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            return sl;
        }

        /// <summary>
        /// Same shape as GetSupportSL, with the payments label.
        /// </summary>
        public static StackLayout GetPaymentCardSL()
        {
            var sl = new StackLayout();
            sl.Padding = new Thickness(25, 20);
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl.Children.Add(new Label
            {
                Text = Localization.Payments,
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            return sl;
        }

        /// <summary>
        /// Same shape as GetSupportSL, with the history label.
        /// </summary>
        public static StackLayout GetHistorySL()
        {
            var sl = new StackLayout();
            sl.Padding = new Thickness(25, 20);
            sl.HorizontalOptions = LayoutOptions.FillAndExpand;
            sl.Children.Add(new Label
            {
                Text = Localization.History,
                FontSize = 20,
                TextColor = Color.BlueItem.ToFormsColor(),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            return sl;
        }
    }
}
