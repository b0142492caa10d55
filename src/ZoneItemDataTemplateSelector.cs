using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// Chooses the zone row template for a ZoneItem made from an offering (no header or info text),
    /// the header template for one with a header text, and the info template otherwise.
    /// </summary>
    public class ZoneItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate ZoneItemTemplate { get; set; }
        public DataTemplate InfoItemTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            ZoneItem zoneItem = item as ZoneItem;
            if (zoneItem != null && zoneItem.Header == null)
            {
                return ZoneItemTemplate;
            }
            if (zoneItem != null && !string.IsNullOrEmpty(zoneItem.Header))
            {
                return HeaderTemplate;
            }
            return InfoItemTemplate;
        }
    }
}
