/*
 * Single-method contract that takes a text announcement and returns nothing.
 */
namespace TyckTill.Interfaces
{
  public interface IAccessibilityService
  {
    void Announce(string announcement);
  }
}
