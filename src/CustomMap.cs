using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DorneNor.Shared
{
    /// <summary>
    /// The map of MapZoneView. When the visible region changes it has the page show the pins that
    /// lie inside it, and a tap selects the zone polygon under the tapped point.
    /// </summary>
    public class CustomMap : Map
    {
        MapZoneView mapZoneView;

        public CustomMap(MapSpan region, MapZoneView mapZoneView)
        {
            this.mapZoneView = mapZoneView;

            // Moved before listening: the page has no pins yet while it builds the map.
            MoveToRegion(region);

            PropertyChanged += OnMapPropertyChanged;
            MapClicked += OnMapClicked;
        }

        private void OnMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "VisibleRegion" || VisibleRegion == null || mapZoneView.pins == null)
            {
                return;
            }

            MapSpan region = VisibleRegion;

            double halfLatitude = region.LatitudeDegrees / 2;
            double halfLongitude = region.LongitudeDegrees / 2;
            Position southWest = new Position(region.Center.Latitude - halfLatitude, region.Center.Longitude - halfLongitude);
            Position northEast = new Position(region.Center.Latitude + halfLatitude, region.Center.Longitude + halfLongitude);

            mapZoneView.removePins();
            mapZoneView.addPinsFromPosition(southWest, northEast);
        }

        private void OnMapClicked(object sender, MapClickedEventArgs e)
        {
            // The polygons hold latitude as X and longitude as Y.
            string zone = MapPolygonHelper.getZoneForPoint(new Point(e.Position.Latitude, e.Position.Longitude), mapZoneView.listWithPolygons);
            mapZoneView.selectPolygon(zone);
        }
    }
}
