/*
 * A reporter's contact details: name, email and two phone numbers.
 */
namespace TyckTill.Models;

public class Contact
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string AlternativPhoneNumber { get; set; }
}
