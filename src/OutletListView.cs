/*
 * Shows a white list of charging outlets that mixes header rows, info rows and outlet rows, and
 * lets callers narrow it by search text and provider. The constructor keeps the supplied list as
 * the master copy and builds three cell templates, which it hands to
 * OutletItemDataTemplateSelector to choose from for each item. Every FilterOutlets call starts
 * again from that master copy, so successive filters do not compound. Each call assigns a new
 * filtered list to ItemsSource between BeginRefresh and EndRefresh.
 */
using DorneNor.Shared.Standard;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class OutletListView : ListView
    {
        /// <summary>
        /// This is the master list, and nothing here modifies it. FilterOutlets reads from it and
        /// assigns new lists to ItemsSource.
        /// </summary>
        private List<OutletItem> outletItems;
        private DataTemplate outletHeaderItem;
        private DataTemplate outletInfoItem;
        private DataTemplate outletItem;

        public OutletListView(List<OutletItem> outletsDetailList, Xamarin.Forms.Color textColor)
        {
            outletItems = outletsDetailList;

            // A null list leaves ItemsSource unset, and a later FilterOutlets call then shows an
            // empty list.
            if (outletItems != null)
            {
                ItemsSource = outletItems;
            }

            BackgroundColor = Color.White.ToFormsColor();

            outletItem = new DataTemplate(() =>
            {
                var outletId = new FixedSizeLabel(18);
                // Bindings are string paths resolved against each item at runtime, so renaming
                // OutletAppChargerDetails or its members breaks them without a compile error.
                outletId.SetBinding(Label.TextProperty, "OutletAppChargerDetails.publicOutletId");
                outletId.TextColor = textColor;
                outletId.MinimumWidthRequest = 300;
                outletId.HorizontalOptions = LayoutOptions.Start;
                outletId.LineBreakMode = LineBreakMode.NoWrap;
                outletId.FontAttributes = FontAttributes.Bold;

                var provider = new FixedSizeLabel(18);
                provider.SetBinding(Label.TextProperty, "OutletAppChargerDetails.provider.name");
                provider.TextColor = textColor;
                provider.HorizontalOptions = LayoutOptions.Start;
                provider.LineBreakMode = LineBreakMode.TailTruncation;

                var accessIcon = new FontAwesomeIcon(FontAwesomeIcon.Icon.ChevronRight)
                {
                    FontSize = 12,
                    TextColor = Color.Black.ToFormsColor(),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };

                var status = new FixedSizeLabel(14);
                status.HorizontalOptions = LayoutOptions.EndAndExpand;
                status.TextColor = textColor;
                status.MinimumWidthRequest = 100;
                status.SetBinding(Label.TextProperty, "OutletAppChargerDetails.LocalizedName");
                // The colour is recomputed from the label's text each time the cell's item
                // changes. Text equal to the localized Available string gets the
                // StartParkingButton colour, PluggedIn gets blue, and any other text, including
                // none, gets red.
                status.BindingContextChanged += (sender, e) =>
                {
                    if (status.Text == Localization.Available)
                    {
                        status.TextColor = Color.StartParkingButton.ToFormsColor();
                    }
                    else if (status.Text == Localization.PluggedIn)
                    {
                        status.TextColor = Color.Blue.ToFormsColor();
                    }
                    else
                    {
                        status.TextColor = Color.Red.ToFormsColor();
                    }
                };

                // Both cell layouts hold the same four views in the same order and differ only in
                // spacing. iOS uses uneven padding with no margin, while other platforms use 5/10
                // padding plus a 10-unit side margin.
                if ((Device.RuntimePlatform.Equals("iOS")))
                {
                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(20, 10, 15, 10),
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = Xamarin.Forms.Color.White,
                            Children = {
                                outletId,
                                provider,
                                status,
                                accessIcon
                                }
                        }
                    };
                }
                else
                {
                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Padding = new Thickness(5, 10),
                            Margin = new Thickness(10, 0, 10, 0),
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = Xamarin.Forms.Color.White,
                            Children = {
                                outletId,
                                provider,
                                status,
                                accessIcon
                                }
                        }
                    };
                }
            });

            // Header rows bind the item's OutletHeader text and use the background colour, which
            // sets them apart from the white outlet and info rows.
            outletHeaderItem = new DataTemplate(() =>
            {
                var outletHeader = new Label();
                outletHeader.HorizontalOptions = LayoutOptions.CenterAndExpand;
                outletHeader.SetBinding(Label.TextProperty, "OutletHeader");
                outletHeader.MinimumWidthRequest = 300;

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(5, 10),
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.Background.ToFormsColor(),
                        Children = {
                            outletHeader
                        }
                    }
                };
            });

            // Info rows show the item's OutletInfo text in a plain white block with the same side
            // margin as outlet rows on non-iOS platforms.
            outletInfoItem = new DataTemplate(() =>
            {
                var outletInfo = new Label();
                outletInfo.SetBinding(Label.TextProperty, "OutletInfo");

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(5, 10),
                        Margin = new Thickness(10, 0, 10, 0),
                        BackgroundColor = Color.White.ToFormsColor(),
                        Children = {outletInfo}
                    }
                };
            });


            // The selector picks one of these three templates for each item, and each template's
            // bindings expect the properties it reads to exist on the items sent to it.
            ItemTemplate = new OutletItemDataTemplateSelector
            {
                OutletHeaderTemplate = outletHeaderItem,
                OutletItemTemplate = outletItem,
                OutletInfoItemTemplate = outletInfoItem
            };
        }

        /// <summary>
        /// Rebuilds the visible list from the master copy. filter is matched case-insensitively as
        /// a substring of publicOutletId or stationName. companyName must equal provider.name
        /// exactly, with case sensitivity, and a blank value or "Alla" turns the company test off.
        /// Each outlet tested needs non-null values for the fields its branch reads, or the query
        /// throws.
        /// </summary>
        public void FilterOutlets(string filter, string companyName, bool needsToBeSorted)
        {
            BeginRefresh();

            List<OutletItem> outlets = new List<OutletItem>();
            List<OutletItem> filteredOutlets = new List<OutletItem>();

            ItemsSource = null;
            // With no master list, an empty list stands in, so every branch below still works and
            // the view ends up empty.
            if (outletItems != null)
            {
                outlets = outletItems;
            }
            ItemsSource = outlets;

            ItemsSource = null;
            // Example: filter "ab" with company "Alla" takes the second branch and keeps an outlet
            // with id "AB-12". A blank filter with company "X" takes the third branch and keeps
            // only outlets whose provider.name is exactly "X".
            if (string.IsNullOrWhiteSpace(filter) && (string.IsNullOrWhiteSpace(companyName) || companyName.Equals("Alla")))
            {
                filteredOutlets.AddRange(outlets);
            }
            else if (!string.IsNullOrWhiteSpace(filter) && ((string.IsNullOrWhiteSpace(companyName) || companyName.Equals("Alla"))))
            {
                filteredOutlets.AddRange(outlets.Where(x => x.OutletAppChargerDetails.publicOutletId.ToLower().Contains(filter.ToLower()) || x.OutletAppChargerDetails.stationName.ToLower().Contains(filter.ToLower())));
            }
            else if (string.IsNullOrWhiteSpace(filter) && !string.IsNullOrWhiteSpace(companyName) && !companyName.Equals("Alla"))
            {
                filteredOutlets.AddRange(outlets.Where(x => x.OutletAppChargerDetails.provider.name.Equals(companyName)));
            }
            else
            {
                // Both tests apply here. The text match runs first, then the exact provider match
                // runs on the remaining outlets.
                filteredOutlets.AddRange(
                                    outlets.Where(x => x.OutletAppChargerDetails.publicOutletId.ToLower().Contains(filter.ToLower()) || x.OutletAppChargerDetails.stationName.ToLower().Contains(filter.ToLower())).Where(y => y.OutletAppChargerDetails.provider.name.Equals(companyName)));
            }
            // This is a fresh list each call, so later filtering never changes the master copy.
            ItemsSource = filteredOutlets;

            // This closes the refresh opened at the top, and each branch reaches it unless its
            // query throws.
            EndRefresh();
        }
    }
}
