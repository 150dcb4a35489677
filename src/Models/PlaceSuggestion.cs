/*
 * One search suggestion: a place name, its type and a display label.
 */
namespace TyckTill.Models;

public class PlaceSuggestion
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string DisplayType { get; set; }
}
