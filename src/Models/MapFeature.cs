/*
 * The fetched details of one existing issue, kept in TinyMapFeature.CachedFeature once loaded.
 */
namespace TyckTill.Models;

public class MapFeature
{
    public string Atgard { get; set; }
    public string Medborgarord { get; set; }
    public string Status { get; set; }
    public string Inkommen { get; set; }
    public string Kommentar { get; set; }
}
