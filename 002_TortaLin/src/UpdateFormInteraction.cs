using System.Drawing;

namespace TortaLin
{
    /// <summary>
    /// Where the update notification panel leaves room for other windows: the screen point just
    /// above its top-right corner, which a window placed above the panel takes as its bottom-right
    /// corner. Empty while the panel is hidden.
    /// </summary>
    internal static class UpdateFormInteraction
    {
        public static Point BottomRightLocation { get; private set; }

        public static void SetBottomRightLocation(Point location)
        {
            BottomRightLocation = location;
        }
    }
}
