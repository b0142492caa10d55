using System.Collections.Generic;

namespace DorneNor.Shared
{
    /// <summary>
    /// One zone shape of the backend's GeoJSON: a Polygon (the zone's area) or a MultiLineString
    /// (the streets of the zone). Each coordinate pair is [longitude, latitude]; both types hold a
    /// list of rings or lines, each a list of pairs. Cached as JSON with the zone offerings.
    /// </summary>
    public class Feature
    {
        public string type { get; set; } = "Feature";
        public Geometry geometry { get; set; }
        public Properties properties { get; set; }

        public class Geometry
        {
            /// <summary>"Polygon" or "MultiLineString".</summary>
            public string type { get; set; }
            public List<List<List<double>>> coordinates { get; set; }
        }

        public class Properties
        {
            /// <summary>The zone's ticket code, as in AppOffering.ticketCode.</summary>
            public string ticketCode { get; set; }

            /// <summary>Line colour, for example "#88FF0000".</summary>
            public string stroke { get; set; }

            /// <summary>Area colour, for example "#8800FF00".</summary>
            public string fill { get; set; }
        }
    }
}
