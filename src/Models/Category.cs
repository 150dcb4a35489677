/*
 * A report category; both checks compare Key exactly, case included.
 */
namespace TyckTill.Models;

public class Category
{
    public string Title { get; set; }
    public string Key { get; set; }

    public bool IsOrdningsstörning() => Key == "Ordningsstörning";

    public bool IsFelanmälan() => Key == "Felanmälan";
}
