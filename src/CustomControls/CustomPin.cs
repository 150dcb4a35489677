using Microsoft.Maui.Controls.Maps;

namespace TyckTill.CustomControls;

/// <summary>
/// A pin for an existing issue (IssueId) or for the user's own place (IsForUser).
/// </summary>
public class CustomPin : Pin
{
    public string IssueId { get; set; }
    public bool IsForUser { get; set; }
    public PinColor Color { get; set; }
}

public class MarkerClickEventArgs : EventArgs
{
    public MarkerClickEventArgs(CustomPin customPin)
    {
        CustomPin = customPin;
    }

    public CustomPin CustomPin { get; }
}
