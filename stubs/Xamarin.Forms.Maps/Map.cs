// Working replacement for Xamarin.Forms.Maps' Map and Pin without a map renderer: the map keeps its
// pins, type and shown region; the phone raises map and pin taps through SendMapClicked and the
// pin's SendMarkerClick/SendInfoWindowClick.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Hybrid
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class Map : View
    {
        private MapSpan visibleRegion;

        public Map()
        {
        }

        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapType MapType { get; set; }

        public bool IsShowingUser { get; set; }

        public MapSpan VisibleRegion
        {
            get { return visibleRegion; }
            private set
            {
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }
            VisibleRegion = mapSpan;
        }

        // The phone calls this for a tap on the map at that point.
        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }
    }

    public class Pin
    {
        public event EventHandler MarkerClicked;

        public event EventHandler InfoWindowClicked;

        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        // The phone calls these for a tap on the pin and on its info window.
        public void SendMarkerClick()
        {
            MarkerClicked?.Invoke(this, EventArgs.Empty);
        }

        public void SendInfoWindowClick()
        {
            InfoWindowClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
