/*
 * Shows zone items in a list whose rows use one of three cell layouts (header, zone or info),
 * picked per item by a ZoneItemDataTemplateSelector. The constructor keeps two lists, a default
 * set that may be null and a full set, and shows the default set when it is present. FilterZones
 * later rebuilds what is shown: it picks one of the two stored lists and keeps the items that
 * match the search text and the chosen company. It can then order the result by distance through
 * GetClosestItems before assigning it as ItemsSource. The stored lists are only read, and
 * filtering and sorting work on a fresh list each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class ZoneListView : ListView
    {
        /// <summary>
        /// Default set shown when there is no search text. It may be null, and then allZoneItems
        /// stands in for it both here and in FilterZones.
        /// </summary>
        private List<ZoneItem> zoneItems;
        /// <summary>
        /// Full set searched whenever FilterZones receives non-empty text, even when zoneItems is
        /// present.
        /// </summary>
        private List<ZoneItem> allZoneItems;

        /// <summary>
        /// Built once in the constructor and handed to the template selector. Each template's
        /// factory runs again for every cell the list creates.
        /// </summary>
        DataTemplate headerItem;
        DataTemplate zoneItem;
        DataTemplate infoItem;

        /// <summary>
        /// Platform-dependent spacing used only by the zone row template. It is set before that
        /// template is created.
        /// </summary>
        Thickness paddingForViewCellStack;
        Thickness marginForViewCellStack;

        public ZoneListView(List<ZoneItem> zoneItems, List<ZoneItem> allZoneItems, Xamarin.Forms.Color textColor)
        {
            this.zoneItems = zoneItems;
            this.allZoneItems = allZoneItems;

            // On iOS, zone rows get padding of 20 left, 10 top, 15 right and 10 bottom, with no
            // margin. Elsewhere, padding is 5 left and right and 10 top and bottom, with a margin
            // of 10 on the left and right only.
            if (Xamarin.Forms.Device.RuntimePlatform.Equals(Xamarin.Forms.Device.iOS))
            {
                paddingForViewCellStack = new Thickness(20, 10, 15, 10);
                marginForViewCellStack = new Thickness(0);
            }
            else
            {
                paddingForViewCellStack = new Thickness(5, 10);
                marginForViewCellStack = new Thickness(10, 0);
            }

            // The list starts with the default set, or with the full set when no default set was
            // passed. If both are null, it starts empty.
            if (this.zoneItems != null)
            {
                this.ItemsSource = this.zoneItems;
            }
            else
            {
                this.ItemsSource = this.allZoneItems;
            }

            this.BackgroundColor = Color.White.ToFormsColor();

            // Zone row: a top line with ticket code, description, distance and a chevron, and a
            // second line with occupancy text. All bindings go through the item's AppOffering.
            // textColor is captured from the constructor argument, so every row keeps the colour
            // given at construction.
            zoneItem = new DataTemplate(() =>
            {
                Label ticketCodeLabel = new FixedSizeLabel(18f);
                ticketCodeLabel.SetBinding(Label.TextProperty, "AppOffering.ticketCode");
                ticketCodeLabel.TextColor = textColor;
                ticketCodeLabel.MinimumWidthRequest = 300;
                ticketCodeLabel.HorizontalOptions = LayoutOptions.Start;
                // The code never wraps while the description is cut at its end, so a long
                // description is the part that gets shortened.
                ticketCodeLabel.LineBreakMode = LineBreakMode.NoWrap;
                ticketCodeLabel.FontAttributes = FontAttributes.Bold;

                Label descriptionLabel = new FixedSizeLabel(18f);
                descriptionLabel.SetBinding(Label.TextProperty, "AppOffering.description");
                descriptionLabel.TextColor = textColor;
                descriptionLabel.HorizontalOptions = LayoutOptions.Start;
                descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;

                var chevronRightIcon = new FontAwesomeIcon(FontAwesomeIcon.Icon.ChevronRight)
                {
                    FontSize = 12,
                    TextColor = Color.Black.ToFormsColor(),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };

                Label distanceLabel = new FixedSizeLabel(14f);
                // EndAndExpand lets the distance take the leftover width of the top line and sit
                // at its right end, which keeps the chevron after it on the right edge.
                distanceLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                distanceLabel.TextColor = textColor;
                distanceLabel.MinimumWidthRequest = 100;
                distanceLabel.SetBinding(Label.TextProperty, "AppOffering.distancePrinted");

                Label occupancyStringLabel = new FixedSizeLabel(14f);
                occupancyStringLabel.HorizontalOptions = LayoutOptions.Start;
                occupancyStringLabel.TextColor = textColor;
                occupancyStringLabel.MinimumWidthRequest = 100;
                occupancyStringLabel.SetBinding(Label.TextProperty, "AppOffering.occupancyString");

                #region layout
                var zoneAndDescriptionStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                zoneAndDescriptionStack.Children.Add(ticketCodeLabel);
                zoneAndDescriptionStack.Children.Add(descriptionLabel);
                zoneAndDescriptionStack.Children.Add(distanceLabel);
                zoneAndDescriptionStack.Children.Add(chevronRightIcon);

                var occupancyStringStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Each item's occupancyVisible decides whether this second line is shown at all.
                occupancyStringStack.SetBinding(StackLayout.IsVisibleProperty, "AppOffering.occupancyVisible");
                occupancyStringStack.Children.Add(occupancyStringLabel);

                //Finalize ViewCell
                var viewCell = new ViewCell();
                // Vertical stack holding both lines and filling the cell, using the platform
                // padding and margin chosen in the constructor.
                var viewCellStack = new StackLayout();
                viewCellStack.Padding = paddingForViewCellStack;
                viewCellStack.Margin = marginForViewCellStack;
                
                viewCellStack.Orientation = StackOrientation.Vertical;
                viewCellStack.VerticalOptions = LayoutOptions.FillAndExpand;
                viewCellStack.HorizontalOptions = LayoutOptions.FillAndExpand;

                viewCellStack.BackgroundColor = Xamarin.Forms.Color.White;

                //add all subviews to the viewcell
                viewCellStack.Children.Add(zoneAndDescriptionStack);
                viewCellStack.Children.Add(occupancyStringStack);

                //return a finalized ListView item to the caller.
                viewCell.View = viewCellStack;
                #endregion
                return viewCell;
            });

            // Header row: one centred label bound to the item's Header, on the background colour
            // rather than white, so section titles stand apart from zone rows.
            headerItem = new DataTemplate(() =>
            {
                Label headerLabel = new Label();
                headerLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                headerLabel.MinimumWidthRequest = 300;
                headerLabel.SetBinding(Label.TextProperty, "Header");

                #region layout
                //Finalize ViewCell
                var viewCell = new ViewCell();
                var viewCellStack = new StackLayout();
                viewCellStack.Padding = new Thickness(5, 10);
                viewCellStack.Orientation = StackOrientation.Horizontal;
                viewCellStack.VerticalOptions = LayoutOptions.CenterAndExpand;
                viewCellStack.BackgroundColor = Color.Background.ToFormsColor();

                //add all subviews to the viewcell
                viewCellStack.Children.Add(headerLabel);

                //return a finalized ListView item to the caller.
                viewCell.View = viewCellStack;
                #endregion
                return viewCell;
            });

            // Info row: a plain label bound to the item's Info, with the same spacing on every
            // platform as zone rows get outside iOS.
            infoItem = new DataTemplate(() =>
            {
                Label infoLabel = new Label();
                infoLabel.SetBinding(Label.TextProperty, "Info");

                #region layout
                //Finalize ViewCell
                var viewCell = new ViewCell();
                var viewCellStack = new StackLayout();
                viewCellStack.Padding = new Thickness(5, 10);
                viewCellStack.Margin = new Thickness(10, 0);
                viewCellStack.BackgroundColor = Color.White.ToFormsColor();

                //add all subviews to the viewcell
                viewCellStack.Children.Add(infoLabel);

                //return a finalized ListView item to the caller.
                viewCell.View = viewCellStack;
                #endregion
                return viewCell;
            });

            // The selector is given all three templates and returns one of them for each item in
            // the list.
            this.ItemTemplate = new ZoneItemDataTemplateSelector
            {
                HeaderTemplate = headerItem,
                ZoneItemTemplate = zoneItem,
                InfoItemTemplate = infoItem
            };
        }

        /// <summary>
        /// Rebuilds the visible list from search text and a company name, and orders it by distance
        /// when needsToBeSorted is true. Text matching is a case-insensitive substring test against
        /// ticketCode or description. Company matching uses fixed division codes for five named
        /// companies and companyDivisionDescription for any other name. Every item must have
        /// non-null ticketCode and description and a non-null company field for the test used,
        /// since ToLower and Equals are called on them directly.
        /// </summary>
        public void FilterZones(string filter, string companyName, bool needsToBeSorted)
        {
            // BeginRefresh and EndRefresh bracket the rebuild, so the list is marked as refreshing
            // until the new source has been assigned.
            BeginRefresh();
            List<ZoneItem> filteredZoneItems = null;
            List<ZoneItem> custFilteredZoneItems = new List<ZoneItem>();
            this.ItemsSource = null;
            // Source choice uses IsNullOrEmpty while the branches below use IsNullOrWhiteSpace. A
            // filter of only spaces therefore switches to the full set but applies no text match,
            // showing every item of allZoneItems that passes the company test.
            if (string.IsNullOrEmpty(filter) && zoneItems != null)
            {
                filteredZoneItems = zoneItems;
            }
            else
            {
                filteredZoneItems = allZoneItems;
            }
            this.ItemsSource = filteredZoneItems;

            this.ItemsSource = null;

            // Each named company maps to its own set of companyDivisionCode values, compared
            // exactly and with case. With search text, the text match runs first and the division
            // test second. For example, filter "cen" with "Kalmar" keeps an item whose description
            // is "Centrum" and whose code is KAL, but drops the same item coded LIN.
            if (companyName == "Malmö")
            {
                if (String.IsNullOrWhiteSpace(filter))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.companyDivisionCode.Equals("MMO") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("PM") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("MKB") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("MKBK") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("MKBS")));
                }
                else
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.ticketCode.ToLower().Contains(filter.ToLower()) ||
                                                                          x.AppOffering.description.ToLower().Contains(filter.ToLower()))
                                                                          .Where(y => y.AppOffering.companyDivisionCode.Equals("MMO") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("PM") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("MKB") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("MKBK") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("MKBS")));
                }

            }
            else if (companyName == "Linköping")
            {
                if (String.IsNullOrWhiteSpace(filter))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.companyDivisionCode.Equals("DUK") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("LIN") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("LINSTA")));
                }
                else
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.ticketCode.ToLower().Contains(filter.ToLower()) ||
                                                                          x.AppOffering.description.ToLower().Contains(filter.ToLower()))
                                                                          .Where(y => y.AppOffering.companyDivisionCode.Equals("DUK") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("LIN") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("LINSTA")));
                }
            }
            else if (companyName == "Kalmar")
            {
                if (String.IsNullOrWhiteSpace(filter))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.companyDivisionCode.Equals("KAL") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("KALBO")));
                }
                else
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.ticketCode.ToLower().Contains(filter.ToLower()) ||
                                                                          x.AppOffering.description.ToLower().Contains(filter.ToLower()))
                                                                          .Where(y => y.AppOffering.companyDivisionCode.Equals("KAL") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("KALBO")));
                }
            }            
            else if (companyName == "Huddinge")
            {
                if (String.IsNullOrWhiteSpace(filter))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.companyDivisionCode.Equals("HUG") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("HUK") ||
                                                                          x.AppOffering.companyDivisionCode.Equals("HUS")));
                }
                else
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.ticketCode.ToLower().Contains(filter.ToLower()) ||
                                                                          x.AppOffering.description.ToLower().Contains(filter.ToLower()))
                                                                          .Where(y => y.AppOffering.companyDivisionCode.Equals("HUG") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("HUK") ||
                                                                          y.AppOffering.companyDivisionCode.Equals("HUS")));
                }
            }
            else if (companyName == "Lund")
            {
                if (String.IsNullOrWhiteSpace(filter))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.companyDivisionCode.Equals("LKP")));
                }
                else
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.ticketCode.ToLower().Contains(filter.ToLower()) ||
                                                                          x.AppOffering.description.ToLower().Contains(filter.ToLower()))
                                                                          .Where(y => y.AppOffering.companyDivisionCode.Equals("LKP")));
                }
            }
            else
            {
                // Any other company name, or none: a blank name or "Alla" means no company filter,
                // and a null name counts as blank. Any other name must equal
                // companyDivisionDescription exactly. The four branches cover each pairing of a
                // blank or non-blank filter with that company condition.
                if (String.IsNullOrWhiteSpace(filter) && (String.IsNullOrWhiteSpace(companyName) || companyName.Equals("Alla")))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems);
                }
                else if (!String.IsNullOrWhiteSpace(filter) && (String.IsNullOrWhiteSpace(companyName) || companyName.Equals("Alla")))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.ticketCode.ToLower().Contains(filter.ToLower()) ||
                                                                          x.AppOffering.description.ToLower().Contains(filter.ToLower())));
                }
                else if (String.IsNullOrWhiteSpace(filter) && !String.IsNullOrWhiteSpace(companyName) && !companyName.Equals("Alla"))
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.companyDivisionDescription.Equals(companyName)));
                }
                else
                {
                    custFilteredZoneItems.AddRange(filteredZoneItems.Where(x => x.AppOffering.ticketCode.ToLower().Contains(filter.ToLower()) ||
                                                                          x.AppOffering.description.ToLower().Contains(filter.ToLower()))
                                                                          .Where(y => y.AppOffering.companyDivisionDescription.Equals(companyName)));
                }

            }

            // Sorting reorders the new list in place, so the stored lists keep their order.
            if(needsToBeSorted)
            {
                GetClosestItems(custFilteredZoneItems); 
            }
            
            this.ItemsSource = custFilteredZoneItems;

            EndRefresh();
        }

        /// <summary>
        /// Reorders items in place by ascending distanceInM using a selection sort: each pass takes
        /// the nearest remaining item with a non-empty distance and appends it. Items without a
        /// distance never win a comparison and are appended in their original order once the others
        /// are used up. For A (no distance), B (500) and C (200), the passes pick C, then B, then
        /// A. Strict &lt; keeps the earlier of two equal distances first. Cost grows with the
        /// square of the count.
        /// </summary>
        private static void GetClosestItems(List<ZoneItem> items)
        {
            // A null or empty list has nothing to order and is left unchanged.
            if (items == null || items.Count == 0)
            {
                return;
            }

            // Work on a copy so the caller's list can be cleared and refilled in sorted order.
            List<ZoneItem> tmpItems = new List<ZoneItem>();
            tmpItems.AddRange(items);
            items.Clear();
            // Runs once per original item. Each pass moves exactly one item from tmpItems to
            // items, so tmpItems is empty at the end.
            for (int i = tmpItems.Count; i != 0; i--)
            {
                // When no remaining item has a distance, this first item is the one taken, which
                // keeps those items in their original order.
                ZoneItem min = tmpItems[0];
                foreach (var z in tmpItems)
                {
                    // Move the starting point to the first item that has a distance, so an item
                    // without one cannot stay chosen when a distanced item remains.
                    if (!string.IsNullOrEmpty(z.AppOffering.distance))
                    {
                        min = z;
                        break;
                    }
                }
                foreach (var item in tmpItems)
                {
                    if (!string.IsNullOrEmpty(item.AppOffering.distance) && item.AppOffering.distanceInM < min.AppOffering.distanceInM)
                    {
                        min = item;
                    }
                }
                tmpItems.Remove(min);
                items.Add(min);
            }
        }
    }
}
