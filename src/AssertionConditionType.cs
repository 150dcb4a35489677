/*
 * Enumerates four assertion conditions: a value being true, false, null or non-null.
 */
namespace TyckTill
{
  public enum AssertionConditionType
  {
    IS_TRUE,
    IS_FALSE,
    IS_NULL,
    IS_NOT_NULL
  }
}
