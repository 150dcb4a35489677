using Microsoft.Maui.Maps;

namespace TyckTill.CustomControls;

/// <summary>
/// The map with the user's own pin. LongPress, Tap, PinDragged and AwaitableMarkerClick are raised and
/// called by a platform map handler.
/// </summary>
public class CustomMap : Microsoft.Maui.Controls.Maps.Map
{
    public CustomMap(MapSpan region) : base(region)
    {
    }

    public CustomPin CurrentIssuePin { get; set; }

    public Func<object, MarkerClickEventArgs, Task> AwaitableMarkerClick { get; set; }

    public event EventHandler<Location> LongPress;
    public event EventHandler<Location> Tap;
    public event EventHandler<Location> PinDragged;
}
