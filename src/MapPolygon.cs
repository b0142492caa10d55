using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// A zone area for the point-in-zone lookup of MapPolygonHelper: its corners as points with X
    /// the latitude and Y the longitude, the zone's ticket code and its colour ("#AARRGGBB").
    /// </summary>
    public class MapPolygon
    {
        public Point[] points { get; set; }
        public string ticketCode { get; set; }
        public string color { get; set; }

        public MapPolygon(Point[] points, string ticketCode, string color)
        {
            this.points = points;
            this.ticketCode = ticketCode;
            this.color = color;
        }
    }
}
