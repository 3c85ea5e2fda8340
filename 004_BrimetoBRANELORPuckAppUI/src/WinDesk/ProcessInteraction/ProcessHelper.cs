/*
 * MoveToBottomOfZOrder has an empty body, so calling it has no effect.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.ProcessInteraction
{
  public static class ProcessHelper
  {
    public static void MoveToBottomOfZOrder()
    {
    }
  }
}
