/*
 * Keys passed to ILocalStorage SetValue and GetValue to select which stored value is read or
 * written.
 */
namespace TyckTill.Helpers;

public enum StorageType
{
  IssueId,
  ScopeListName,
  Photos,
  Description,
  Address,
  CitizenWord,
  Category,
  FullName,
  Email,
  PhoneNumber,
  AlternativePhoneNumber,
  FollowedIssues,
  OrdningsstorningInfoHasBeenShown,

  // Form
  Contact
}
