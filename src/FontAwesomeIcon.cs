/*
 * Shows a FontAwesome glyph as a Label. Both constructors set the font family, and the
 * optional-parameter one also sets the text, normally one of the nested Icon characters. The Image
 * property is independent of the label's own text and font.
 */
using System.Runtime.CompilerServices;
using Xamarin;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class FontAwesomeIcon : Label
    {
        public const string Typeface = "FontAwesome";

        /// <summary>
        /// With no arguments, C# picks this constructor over the optional-parameter one, so Text
        /// stays unset until a caller assigns a glyph.
        /// </summary>
        public FontAwesomeIcon()
        {
            this.FontFamily = Typeface;
        }

        public FontAwesomeIcon(string fontAwesomeIcon = null)
        {
            this.FontFamily = Typeface;
            this.Text = fontAwesomeIcon;
        }

        /// <summary>
        /// The icon as an image, for controls that take an image file. No glyph is drawn to a file
        /// here, so File stays empty unless a caller sets it.
        /// </summary>
        public FileImageSource Image { get; set; } = new FileImageSource();

        /// <summary>
        /// Each value is one private-use character that appears as an icon only in the FontAwesome
        /// font. Upper or lower case in the hex escape gives the same character, so InfoIcon here
        /// equals InfoIcon in FontAwesomeButton.Icon.
        /// </summary>
        public static class Icon
        {
            public static readonly string Gear = "\uf013";
            public static readonly string Globe = "\uf0ac";
            public static readonly string MobilePhone = "\uf10b";
            public static readonly string Car = "\uf1b9";
            public static readonly string MapMarker = "\uf041";
            public static readonly string CreditCard = "\uf09d";
            public static readonly string Login = "\uf090";
            public static readonly string Pencil = "\uf040";
            public static readonly string ChevronRight = "\uf054";
            public static readonly string FileTextO = "\uf0f6";
            public static readonly string ArrowRight = "\uf061";
            public static readonly string InfoIcon = "\uf05a";
            public static readonly string ShareIcon = "\uf064";
            public static readonly string BanIcon = "\uf05E";
            public static readonly string ExternalUrl = "\uf08B";
            public static readonly string checkmarkIcon = "\uf00C";
            public static readonly string ArrowCircleLeft = "\uf0a8";
        }
    }
}
