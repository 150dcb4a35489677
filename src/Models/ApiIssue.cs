/*
 * The body posted for a new issue: category and subject, description, position and address, photos
 * listed by id, and the reporter's contact details.
 */
namespace TyckTill.Models;

public class ApiIssue
{
    public string Category { get; set; }
    public string CommonWord { get; set; }
    public string Description { get; set; }
    public string IssueAddress { get; set; }
    public double Lat { get; set; }
    public double Lng { get; set; }
    public string NewSource { get; set; }
    public string Source { get; set; }
    public string[] AttachedPhotoIds { get; set; }
    public string CitizenName { get; set; }
    public string EmailAddress { get; set; }
    public string PhoneNumber { get; set; }
    public string PhoneNumber2 { get; set; }
}
