/*
 * An email address paired with an issue number, sent as one follower.
 */
namespace TyckTill.Models;

public class Follower
{
    public string IssueNumber { get; set; }
    public string Email { get; set; }
}
