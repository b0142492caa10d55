using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// A button with a fixed text size (Size), like FixedSizeLabel; the form with a hex colour also
    /// sets its background.
    /// </summary>
    public class ButtonAppCompat : Button
    {
        public float Size { get; set; }

        public ButtonAppCompat()
        {
        }

        public ButtonAppCompat(float size)
        {
            Size = size;
        }

        public ButtonAppCompat(float size, string hexColor) : this(size)
        {
            BackgroundColor = Color.FromHex(hexColor);
        }
    }
}
