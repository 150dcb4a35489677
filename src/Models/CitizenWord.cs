/*
 * Each field is copied straight across from CommonWord, with Value becoming Key and Name becoming
 * Title, and Mandatory turns the three flags into one lookup by form field.
 */
namespace TyckTill.Models;

/// <summary>
/// A topic as the app shows and stores it, made from the server's CommonWord.
/// </summary>
public class CitizenWord
{
    public string Key { get; set; }
    public string Title { get; set; }
    public string Category { get; set; }
    public bool PhotosMandatory { get; set; }
    public bool DescriptionMandatory { get; set; }
    public bool LocationMandatory { get; set; }

    public static CitizenWord Create(CommonWord commonWord) => new CitizenWord
    {
        Key = commonWord.Value,
        Title = commonWord.Name,
        Category = commonWord.Category,
        PhotosMandatory = commonWord.PhotosMandatory,
        DescriptionMandatory = commonWord.DescriptionMandatory,
        LocationMandatory = commonWord.LocationMandatory,
    };

    /// <summary>
    /// Only Location, Description and AttachedImages can be required; any other field type gives
    /// false, so a new field type stays optional until it gets an arm here.
    /// </summary>
    public bool Mandatory(FieldType fieldType) => fieldType switch
    {
        FieldType.Location => LocationMandatory,
        FieldType.Description => DescriptionMandatory,
        FieldType.AttachedImages => PhotosMandatory,
        _ => false,
    };
}
