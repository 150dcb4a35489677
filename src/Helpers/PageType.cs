namespace TyckTill.Helpers;

/// <summary>
/// Passed to help content lookup; HelpPage_None sits last and stands for no page.
/// </summary>
public enum PageType
{
  /* Help page uses custom enum PageType (below) as a parameter for calling different help content.
   * This PageType can not be mixed up with PageTypeEnum used in url API calls   
  */
  HelpPage_Start,
  HelpPage_MainForm,
  HelpPage_Category,
  HelpPage_CommonWord,
  HelpPage_Description,
  HelpPage_Location,
  HelpPage_Photo,
  HelpPage_Contact,
  HelpPage_None
}
