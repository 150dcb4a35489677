using System.Net.Mail;

namespace TyckTill.Helpers;

public static class EmailUtil
{
    /// <summary>
    /// Null or blank is invalid; otherwise a single address with a dotted domain, such as namn@exempel.se.
    /// </summary>
    public static bool IsValidEmailAddress(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return false;

        return MailAddress.TryCreate(email.Trim(), out var address)
            && address.Address == email.Trim()
            && address.Host.Contains('.');
    }
}
