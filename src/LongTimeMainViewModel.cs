/*
 * Holds the long-term parking state behind a view and forwards user actions to ILongTermService.
 * Init resolves the service from Xamarin's DependencyService once and then loads data. FetchData
 * rebuilds the bound list: permit entries come first in server order, then purchased tickets that
 * are not permit tickets, newest first. SendManualApply reloads the list only when the application
 * comes back pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;


namespace DorneNor.Shared
{
    public class LongTimeMainViewModel : BaseViewModel
    {
       
        private ILongTermService svc;

        /// <summary>
        /// The collection the UI binds to. Permit entries are added before tickets, so the two
        /// groups are never sorted together.
        /// </summary>
        public ObservableCollection<LongTimeTicketsViewModel> LongTermParkingList { get; set; } = new ObservableCollection<LongTimeTicketsViewModel>();

        public List<PaidParking> ListRegistrationPermits { get; set; } = new List<PaidParking>();
        public List<LongTimeTicketsViewModel> ListRegistrationPermitsSorted { get; set; } = new List<LongTimeTicketsViewModel>();

        /// <summary>
        /// Reset to false after every fetch; nothing in this class sets it to true.
        /// </summary>
        public bool OnAppearingCalled;

        public string registrationNumberForPermitExtending { get; set; }
        public string selectedZoneForPermitExtending { get; set; }
        public STATUS statusForPermitExtending { get; set; }


        public LongTimeMainViewModel()
        {
        }

        public async Task Init()
        {

            // The service is resolved only here, so calling FetchData or any send method before
            // Init uses a null svc.
            if (svc == null)
            {
                svc = DependencyService.Get<ILongTermService>();
            }

            await FetchData();
        }

        public async Task FetchData()
        {
            // The data is fetched before the lists are cleared, so if GetCurrent throws, the
            // previous contents stay.
            var res = await svc.GetCurrent();
            LongTermParkingList.Clear();
            ListRegistrationPermitsSorted.Clear();
            ListRegistrationPermits.Clear();

            generatePermits(res);
            

            foreach (var permit in res.PurchasedTickets)
            {
                // Tickets restricted as REQUIRES_PERMIT or IS_PERMIT are left out; every other
                // restriction value, including null, is kept.
                if (permit.Restriction != "REQUIRES_PERMIT" && permit.Restriction != "IS_PERMIT")
                {

                    var vmItem = new LongTimeTicketsViewModel(permit);
                    ListRegistrationPermitsSorted.Add(vmItem);
                }
            }
            // This assigns a new list instance, so any earlier reference to
            // ListRegistrationPermitsSorted no longer sees updates.
            ListRegistrationPermitsSorted = ListRegistrationPermitsSorted.OrderByDescending(date => date.ValidFromDateTime).ToList();

            foreach (var permit in ListRegistrationPermitsSorted)
            {
                LongTermParkingList.Add(permit);
            }

            OnAppearingCalled = false;
        }

        private void generatePermits(TicketsHistory res) {
            foreach (var permitInfo in res.RegistrationNumberPermitInformations)
            {
                var vmItem = new LongTimeTicketsViewModel(permitInfo);
                LongTermParkingList.Add(vmItem);

                ListRegistrationPermits.Add(permitInfo);
            }        
        }


        #region send messages

        public async Task SendManualApply(AppResidentialParkingApplicationRequest req)
        {
            var res = await svc.SendManualPermit(req);

            // The status must equal "PENDING" exactly, case included. A null status or any other
            // value leaves the list unrefreshed.
            var needsApproval = res.status != null && res.status.Equals("PENDING");
            if (needsApproval)
            {
                await FetchData();
            }
        }

        public async Task CancelSubscription(string permitId)
        {
            // The returned result code is ignored and the list is not reloaded after cancelling.
            await svc.SendCancelSubscriptionRequest(permitId);

        }

        public async Task SendTicketRequest(TicketData ticket, bool isExpanded)
        {
            await svc.SendTicketRequest(ticket, isExpanded);
        }

        /// <summary>
        /// Session is forced to NO. Fields such as parkingTime and companyAccount stay at their
        /// defaults.
        /// </summary>
        public TicketData CreateTicketData(LongTimeTicketsViewModel vm)
        {
            var newTicket = new TicketData();
            newTicket.registrationNumber = vm.RegistrationNumber;
            newTicket.orderCode = vm.permitInfo.OrderCode;
            newTicket.companyCode = vm.CompanyDivisionCode;
            newTicket.session = AppTicketRequest.Session.NO;
            return newTicket;
        }

        public async Task<AuthenticatedMessageInfoResponse> ChangeTicketRegistration(PaidParking parking, string regNumber)
        {
            return await svc.ChangeTicketRegistrationNumber(parking, regNumber);
        }


        #endregion

    }
}
