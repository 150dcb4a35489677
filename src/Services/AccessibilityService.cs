/*
 * Passes an announcement on to the screen reader through MAUI's SemanticScreenReader.
 */
using TyckTill.Interfaces;

namespace MauiTyckTillApp;

public class AccessibilityService : IAccessibilityService
{
    public void Announce(string announcement)
    {
        SemanticScreenReader.Announce(announcement);
    }
}
