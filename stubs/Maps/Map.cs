// Stand-in for Microsoft.Maui.Controls.Maps: a map is drawn by a platform renderer, which no build here has.
// It holds the pins and the shown region, and raises MapClicked when the phone stand-in delivers a click.
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Controls.Maps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Location Location { get; set; }
        public PinType Type { get; set; }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;
    }

    public class PinClickedEventArgs : EventArgs
    {
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Location location) => Location = location;

        public Location Location { get; }
    }

    public class Map : View
    {
        /// <summary>The shown region is a renderer's business: there is none here.</summary>
        public Map(MapSpan region)
        {
        }

        public IList<Pin> Pins { get; } = new List<Pin>();
        public bool IsShowingUser { get; set; }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public void MoveToRegion(MapSpan region)
        {
        }

        /// <summary>The one way in for a click on the map, as a platform's map handler would report it.</summary>
        public void SendMapClicked(Location location) => MapClicked?.Invoke(this, new MapClickedEventArgs(location));
    }
}

namespace Microsoft.Maui.Maps
{
    public class MapSpan
    {
        public MapSpan(Location center, double latitudeDegrees, double longitudeDegrees) => Center = center;

        public Location Center { get; }
    }
}
