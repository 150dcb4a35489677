/*
 * The server's answer to a post; an issue counts as created whenever IssueId is non-empty.
 */
namespace TyckTill.Models;

public class ApiPostResponse
{
    public string IssueId { get; set; }
    public string Message { get; set; }
    public string ScopeListName { get; set; }
    public string Status { get; set; }
    public bool IssueWasCreated => !string.IsNullOrEmpty(IssueId);
}
