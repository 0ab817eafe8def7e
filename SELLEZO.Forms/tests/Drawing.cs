using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

// Mono's Windows Forms is not thread-safe, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELLEZO.Forms.Tests
{
    /// <summary>Paints controls into bitmaps and compares colours.</summary>
    static class Drawing
    {
        public static Bitmap Paint(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        public static bool Near(Color actual, Color expected, int tolerance = 40)
        {
            return Math.Abs(actual.R - expected.R) + Math.Abs(actual.G - expected.G) + Math.Abs(actual.B - expected.B) <= tolerance;
        }
    }
}
