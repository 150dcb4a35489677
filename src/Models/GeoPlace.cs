/*
 * A named place with its coordinates and municipality.
 */
namespace TyckTill.Models;

public class GeoPlace
{
    public string Name { get; set; }
    public double Lat { get; set; }
    public double Lng { get; set; }
    public string Municipality { get; set; }
}
