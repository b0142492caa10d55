using System.Collections.Generic;

namespace DorneNor.Shared
{
    /// <summary>
    /// What the map draws for one ring or line of a zone feature: the colour (the fill of a
    /// Polygon, the stroke of a MultiLineString), the geometry type, the [longitude, latitude]
    /// pairs and the zone's ticket code.
    /// </summary>
    public class MapItemObject
    {
        public string color { get; set; }
        public string geometryType { get; set; }
        public List<List<double>> coordinates { get; set; }
        public string ticketCode { get; set; }

        public MapItemObject(string color, string geometryType, List<List<double>> coordinates, string ticketCode)
        {
            this.color = color;
            this.geometryType = geometryType;
            this.coordinates = coordinates;
            this.ticketCode = ticketCode;
        }
    }
}
