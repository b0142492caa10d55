namespace DorneNor.Shared
{
    /// <summary>
    /// One row of a zone list: either a zone (AppOffering), a section header or an info text.
    /// ZoneItemDataTemplateSelector picks the row template from which of these is set.
    /// </summary>
    public class ZoneItem
    {
        public AppOffering AppOffering { get; set; }
        public string Header { get; set; }
        public string Info { get; set; }

        public ZoneItem(AppOffering appOffering)
        {
            AppOffering = appOffering;
        }

        public ZoneItem(string header, string info)
        {
            Header = header;
            Info = info;
        }
    }
}
