namespace TyckTill.Helpers;

public static class Constants
{
    /// <summary>
    /// Where the map starts when neither a saved place nor the device's position is known.
    /// </summary>
    public static readonly Location StockholmCentral = new Location(59.3300, 18.0586);
}
