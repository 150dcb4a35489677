namespace TyckTill.Models;

/// <summary>
/// An existing issue as a pin on the map; CachedFeature keeps its details once fetched.
/// </summary>
public class TinyMapFeature
{
    public string Id { get; set; }
    public string Status { get; set; }
    public Location Position { get; set; }
    public MapFeature CachedFeature { get; set; }
}
