using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// An image drawn in one colour, Foreground.
    /// </summary>
    public class IconView : Image
    {
        public Xamarin.Forms.Color Foreground { get; set; }
    }
}
