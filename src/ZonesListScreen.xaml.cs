/*
 * Lists the ticket offerings for one company and hands the chosen one back to the long-term
 * parking flow. On each appearance, ZonesViewModel.filterCompany builds the company's list from
 * the offerings already loaded into the CompaniesViewModel. Text typed into the search box then
 * narrows that prepared list. A tap writes the offering, a label and button text into the shared
 * LongTimeAddNewViewModel, then removes the company page and pops this one. The user is returned
 * to the page below both.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DorneNor.Shared.Standard;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public partial class ZonesListScreen : ContentPage
    {
        ZonesViewModel Model = new ZonesViewModel();

        /// <summary>
        /// The constructor replaces this instance with the one passed in, which holds the loaded
        /// offerings.
        /// </summary>
        CompaniesViewModel cModel = new CompaniesViewModel();

        Company company;

        LongTimeAddNewViewModel ltViewModel;
        
        private ZonesListScreen ()
		{
		}

        /// <summary>
        /// All three arguments default to null, but OnAppearing reads cModel and company, and the
        /// tap handler writes to ltViewModel.
        /// </summary>
        public ZonesListScreen(CompaniesViewModel cModel = null, Company company = null, LongTimeAddNewViewModel ltViewModel = null)
        {
            InitializeComponent();
            this.cModel = cModel;
            this.company = company;
            this.ltViewModel = ltViewModel;
            BindingContext = Model;
            NavigationPage.SetHasNavigationBar(this, false);
        }


        protected override void OnAppearing()
		{
            base.OnAppearing();
            // This rebuilds longTermTicketOfferings from cModel.offerings on every appearance and
            // reapplies the company's narrowing.
            Model.filterCompany(cModel.offerings, company.name);

            //Android with white screen
            if (App.shouldImplementAndroidWhiteScreenWorkaround)
            {
                new AndroidWhiteScreenWorkaround(zoneListScreenMainStack);
            }
        }

		private void OnBackButtonClicked(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

        private void OnTextChange(object sender, TextChangedEventArgs e)
        {
            // This filters the list prepared by filterCompany, not the raw offerings, so a search
            // never shows entries outside the company's set.
            Model.FilterZones(Model.longTermTicketOfferings, e.NewTextValue, this.company.name);
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            AppOffering offering = e.Item as AppOffering;
            // AppOffer is set before any alert, so it already holds the offering whichever branch
            // follows.
            ltViewModel.AppOffer = offering;
            if(offering.companyDivisionDescription.Equals("PMalmö") ||offering.companyDivisionDescription.Equals("Malmö Gatumark")){
                if (offering.description.Contains("boende"))
                {
                    // DisplayAlert with two buttons returns true for the first and false for the
                    // second. Either answer leads to SelectListItem. The continuation runs on the
                    // UI context because SelectListItem changes navigation.
                    DisplayAlert(Localization.companyDivisionDescriptionTitle, Localization.locationPermit, Localization.dontTellAgain, "Ok").ContinueWith(t =>
                    {
                        if (t.Result)
                        {
                            SelectListItem(offering);
                        }
                        else
                        {
                                SelectListItem(offering);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    SelectListItem(offering);
                }
            }
            else
                {
                    SelectListItem(offering);
                }
            ((ListView)sender).SelectedItem = null;
        }

        private void SelectListItem(AppOffering item)
        {
			// Entries with ticketCode "Tillstånd" are the permit entries that filterCompany adds.
			// Their label shows only the code and the button uses the permit text.
			if (item.ticketCode.Equals("Tillstånd"))
            {
                ltViewModel.CreateParkingButton = Localization.regPermitMessageLongTime;
                ltViewModel.SelectedZoneLabel = item.ticketCode;
                ltViewModel.SetupTimeSelector(item);
                goBack();
            }
            else 
            {
                ltViewModel.CreateParkingButton = Localization.createParkingButton;
                // The label joins code and description, for example ticketCode "A1" and
                // description "North" give "A1, North".
                ltViewModel.SelectedZoneLabel = item.ticketCode + ", " + item.description ;
                ltViewModel.SetupTimeSelector(item);
                goBack();
            }
        }

        private void goBack()
        {
            // Count - 2 is the page directly below this one, the company list that pushed it.
            // Removing it and then popping returns past both pages. The stack must hold at least
            // two pages.
            Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            Navigation.PopAsync();
        }
    }
}
