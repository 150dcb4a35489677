namespace TyckTill
{
  public enum AssertionConditionType
  {
    /// <summary>
    /// Condition kinds an assertion method can be declared to check.
    /// </summary>
    IS_TRUE,
    IS_FALSE,
    IS_NULL,
    IS_NOT_NULL
  }
}
