/*
 * Ten named pin colors as a plain enum, numbered from zero.
 */
using Microsoft.Maui.Graphics;

namespace TyckTill.CustomControls
{
  public enum PinColor { Azure, Blue, Cyan, Green, Magenta, Orange, Red, Rose, Violet, Yellow }
}
