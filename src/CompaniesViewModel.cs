using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DorneNor.Shared
{
    /// <summary>
    /// Loads the long-term offerings and the companies they belong to, one Company per division
    /// description, for the company list of the long-term tab. The offerings are kept for the
    /// zone list of the company picked.
    /// </summary>
    public class CompaniesViewModel : BaseViewModel
    {
        public List<AppOffering> offerings = new List<AppOffering>();

        public ObservableCollection<Company> Companies { get; set; } = new ObservableCollection<Company>();

        public async Task Init()
        {
            RequestSender requestSender = new RequestSender();
            AppOfferingsResponse response = await requestSender.sendOfferingsRequest(ProductType.LONG_TERM, null);

            // A null list is the failure signal; the caller shows the message.
            if (response.ticketOfferings == null)
            {
                throw new Exception(response.resultCode.infoText);
            }

            offerings = response.ticketOfferings;

            Companies.Clear();
            foreach (string name in offerings.Select(o => o.companyDivisionDescription)
                                             .Where(d => !string.IsNullOrEmpty(d))
                                             .Distinct()
                                             .OrderBy(d => d))
            {
                Companies.Add(new Company(name));
            }
        }
    }
}
