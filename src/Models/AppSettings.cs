/*
 * Whether the app may be used, plus a message; HasMessage ignores blank text.
 */
namespace TyckTill.Models;

public class AppSettings
{
    public bool HasAccess { get; set; }
    public string Message { get; set; }
    public bool HasMessage => !string.IsNullOrWhiteSpace(Message);
}
