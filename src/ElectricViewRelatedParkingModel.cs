/*
 * Carries the related parking zone that the charging popup displays, plus a company account.
 */
namespace DorneNor.Shared
{
    public class ElectricViewRelatedParkingModel : BaseViewModel
    {
        public RelatedParkingZone relatedParkingInfo { get; internal set; }
        public CompanyAccount companyAccount { get; set; }

        public ElectricViewRelatedParkingModel()
        {
        }
    }
}
