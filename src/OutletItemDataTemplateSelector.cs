using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Chooses the outlet row template for an OutletItem with charger details, the header template
    /// for one with a header text, and the info template otherwise.
    /// </summary>
    public class OutletItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OutletHeaderTemplate { get; set; }
        public DataTemplate OutletItemTemplate { get; set; }
        public DataTemplate OutletInfoItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            OutletItem outletItem = item as OutletItem;
            if (outletItem != null && outletItem.OutletAppChargerDetails != null)
            {
                return OutletItemTemplate;
            }
            if (outletItem != null && !string.IsNullOrEmpty(outletItem.OutletHeader))
            {
                return OutletHeaderTemplate;
            }
            return OutletInfoItemTemplate;
        }
    }
}
