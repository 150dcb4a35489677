/*
 * A help text from the server, held in its single Value.
 */
namespace TyckTill.Models;

public class HelpText
{
    public string Value { get; set; }
}
