/*
 * Holds the outlet list shown by the electric charging page and keeps it in step with a charging
 * service. FetchData loads one offering's chargers into two lists that share the same objects:
 * allChargingDetails as the unfiltered copy and ChargingDetailList as the bound, visible one.
 * FilterOutlets rebuilds only the visible list from the unfiltered copy. FetchDataForChargerId
 * replaces the visible list with search results. Init must run before either fetch, since it
 * supplies the service both of them call.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using DorneNor.Shared;
using DorneNor.Shared.Standard;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static DorneNor.Shared.AppGetChargerDetailsResponse;

namespace DorneNor.Shared
{
    public class ElectricListViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until Init runs; both fetch methods call through it.
        /// </summary>
        IChargingService svc;
        public ObservableCollection<AppChargerDetails> ChargingDetailList { get; set; }
        public IEnumerable<AppChargerDetails> FilteredChargingDetailList { get; set; }
        /// <summary>
        /// Unfiltered result of the last FetchData. FilterOutlets filters from this, so outlets
        /// loaded by FetchDataForChargerId are not added here.
        /// </summary>
        public List<AppChargerDetails> allChargingDetails = new List<AppChargerDetails>();
        private string outletListTitle = "";
        ChargerStatus outletStatus;


        public ElectricListViewModel()
        {
            ChargingDetailList = new ObservableCollection<AppChargerDetails>();
        }

        public void Init()
        {
            if (svc == null)
            {
                svc = DependencyService.Get<IChargingService>();
            }
        }

        public string OutletListTitle
        {
            set
            {
                outletListTitle = value;
                OnPropertyChanged("OutletListTitle");
            }
            get
            {
                return outletListTitle;
            }
        }
        public ChargerStatus OutletStatus
        {
            set
            {
                outletStatus = value;
                OnPropertyChanged("OutletStatus");
            }
            get
            {
                return outletStatus;
            }
        }

        public async Task FetchData(AppOffering appOffering)
        {

            // Both lists are emptied before the request, so if it fails the page shows no outlets
            // rather than the previous offering's.
            ChargingDetailList.Clear();
            allChargingDetails.Clear();
            try
            {
                // Only the first zone's site id is used. An offering with no zones throws here and
                // ends in the localized exception below.
                string siteId = appOffering.zones[0].externalSiteId;
                string merchantCode = appOffering.companyDivisionCode;
                var detailsResult = await svc.GetChargerStatus(siteId, merchantCode);
                string zoneText = appOffering.description;
                if (detailsResult.chargerDetails != null)
                {
                    foreach (var det in detailsResult.chargerDetails)
                    {
                        // Each detail is stamped with the offering it came from, which the page
                        // reads when an outlet is tapped. The same object goes into both lists.
                        det.zone = zoneText;
                        det.siteId = siteId;
                        det.appOffering = appOffering;
                        ChargingDetailList.Add(det);
                        allChargingDetails.Add(det);

                    }
                }
            }
            catch
            {
                // Any failure, from the service or from the data, is replaced by one localized
                // message, which the page shows in an alert.
                throw new Exception(Localization.outletsNotAvailable);
            }
        }


        public void ClearList()
        {
            ChargingDetailList.Clear();
            allChargingDetails.Clear();
        }

        /// <summary>
        /// Matches case-insensitively as a substring of the outlet's public id or its status. For
        /// example, "avail" keeps both AVAILABLE and UNAVAILABLE outlets. An empty or
        /// whitespace-only filter restores the full list.
        /// </summary>
        public void FilterOutlets(string filter)
        {


            List<AppChargerDetails> filteredList = new List<AppChargerDetails>();
            if (!string.IsNullOrWhiteSpace(filter))
            {
                filteredList.AddRange(allChargingDetails.Where(x =>
                x.publicOutletId.ToLower().Contains(filter.ToLower()) || x.status.ToLower().Contains(filter.ToLower())));

                PopulateOutletList(filteredList);

            }
            else
            {
                PopulateOutletList(allChargingDetails);
            }

        }

        /// <summary>
        /// Refills the existing bound collection instead of replacing it, so the view keeps
        /// listening to the same instance. Each Add raises its own change notification.
        /// </summary>
        public void PopulateOutletList(List<AppChargerDetails> chargerDetailsList)
        {
            ChargingDetailList.Clear();
            foreach (var item in chargerDetailsList)
            {
                ChargingDetailList.Add(item);
            }
        }

        /// <summary>
        /// Replaces the visible list only when the search returns at least one outlet; an empty
        /// result leaves the list as it was. Each result is linked to the offering whose first zone
        /// has the same site id, and the last match wins. Results with no match keep whatever
        /// offering they arrived with.
        /// </summary>
        internal async Task FetchDataForChargerId(string chargerId, List<AppOffering> ticketOfferingsList)
        {
            try
            {
                var detailsResult = await svc.SearchForOutletNumbers(chargerId);
                if (detailsResult.chargerDetails != null && detailsResult.chargerDetails.Count > 0)
                {
                    ChargingDetailList.Clear();
                    foreach (var det in detailsResult.chargerDetails)
                    {
                        foreach (var offer in ticketOfferingsList)
                        {
                            if (det.siteId == offer.zones[0].externalSiteId)
                            {
                                det.appOffering = offer;
                                det.zone = offer.description;
                            }
                        }
                        ChargingDetailList.Add(det);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
