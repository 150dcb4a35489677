namespace TyckTill.Models;

/// <summary>
/// One photo of a created issue, sent on its own after the issue.
/// </summary>
public class ApiAttachment
{
    public string IssueId { get; set; }
    public string ScopeListName { get; set; }
    public string PhotoId { get; set; }
    public string FileName { get; set; }
    public byte[] ImageData { get; set; }
}
