namespace DorneNor.Shared
{
    /// <summary>
    /// One row of OutletListView: a heading, an information text, or a charging outlet.
    /// </summary>
    public class OutletItem
    {
        public string OutletHeader { get; set; }
        public string OutletInfo { get; set; }
        public AppChargerDetails OutletAppChargerDetails { get; set; }
    }
}
