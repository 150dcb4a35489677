namespace TyckTill.Models;

/// <summary>
/// A subject as the server sends it, with the fields it makes mandatory.
/// </summary>
public class CommonWord
{
    public string Name { get; set; }
    public string Value { get; set; }
    public string Category { get; set; }
    public bool PhotosMandatory { get; set; }
    public bool DescriptionMandatory { get; set; }
    public bool LocationMandatory { get; set; }
}
