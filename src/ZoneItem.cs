namespace DorneNor.Shared
{
    /// <summary>
    /// One row of a zone list: either a zone (AppOffering), a section header or an info text.
    /// ZoneItemDataTemplateSelector picks the row template from which of these is set. A header or
    /// info row has an empty AppOffering (no ticket code), as the list's filter, sort and tap read
    /// the offering of every row.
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
            AppOffering = new AppOffering();
            Header = header;
            Info = info;
        }
    }
}
