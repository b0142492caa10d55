/*
 * Shows purchased tickets as a transparent list. Each row stacks three white labels: the
 * registration number in bold, the end of validity and the ticket description. The constructor
 * keeps the given list and uses it directly as the items source. The item template builds a fresh
 * cell for each row. Two converters turn the bound values into display text: one prefixes the
 * description, and the other turns a millisecond Unix time into local time text through
 * Utils.FromUnixTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class PurchasedTicketListView : ListView
    {

        private List<PurchasedTicket> purchasedTickets;

        public PurchasedTicketListView(List<PurchasedTicket> purchasedTickets)
        {
            this.purchasedTickets = purchasedTickets;
            // A plain List raises no change notifications, so items added or removed later are not
            // picked up by the list view on their own.
            ItemsSource = this.purchasedTickets;
            BackgroundColor = Xamarin.Forms.Color.Transparent;
            ItemTemplate = new DataTemplate(() =>
            {
                var registrationNumberLabel = new Label();

                registrationNumberLabel.SetBinding(Label.TextProperty, "registrationNumber");

                registrationNumberLabel.FontAttributes = FontAttributes.Bold;
                registrationNumberLabel.TextColor = Color.White.ToFormsColor();
                registrationNumberLabel.FontSize = 22;
                
                var validUntilLabel = new Label();
                validUntilLabel.SetBinding(Label.TextProperty,
                new Binding("validUntil", BindingMode.TwoWay, new PurchasedTicketListViewValiduntilConverter()));
                validUntilLabel.TextColor = Color.White.ToFormsColor();
                validUntilLabel.FontSize = 14;

                var purchasedTicketSpec = new Label();
               purchasedTicketSpec.SetBinding(Label.TextProperty,
                new Binding("ticketDescription", BindingMode.TwoWay, new PurchasedTicketListViewZoneConverter()));
                purchasedTicketSpec.TextColor = Color.White.ToFormsColor();
                purchasedTicketSpec.FontSize = 14;

                var viewCell = new ViewCell();

                // The outer horizontal stack, with 5-unit padding, wraps the vertical stack and
                // becomes the cell's view.
                var horizontalStacklayout = new StackLayout();
                horizontalStacklayout.Padding = new Thickness(5, 5);
                horizontalStacklayout.Orientation = StackOrientation.Horizontal;
                horizontalStacklayout.VerticalOptions = LayoutOptions.StartAndExpand;
                var horizontalChildren = horizontalStacklayout.Children;

                // Zero spacing keeps the three lines tight together.
                var verticalStacklayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 0
                }; // verticalLayout
                verticalStacklayout.Children.Add(registrationNumberLabel);
                verticalStacklayout.Children.Add(validUntilLabel);
                verticalStacklayout.Children.Add(purchasedTicketSpec);

                horizontalChildren.Add(verticalStacklayout);
                viewCell.View = horizontalStacklayout;

                return viewCell;
            });
        } // constructor
    } // class PurchasedTicketListView
    class PurchasedTicketListViewZoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields just the prefix, because string concatenation treats null as
            // empty.
            return "Zon: " + value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    class PurchasedTicketListViewValiduntilConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing needs a boxed long, so null or a different numeric type throws here.
            long validUntil = (long)value;
            // ToString uses the current culture's format. For example, 60000 becomes one minute
            // past the epoch, shown in local time.
            return "Giltig till: " + Utils.FromUnixTime(validUntil).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


} // ns
