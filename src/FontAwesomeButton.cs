/*
 * Provides a Button meant to show a FontAwesome glyph as its text, plus a nested set of glyph
 * characters to pass to it. Only the constructor taking a string sets the font family.
 */
using System.Runtime.CompilerServices;
using Xamarin;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class FontAwesomeButton : Button
    {
        public const string Typeface = "FontAwesome";

        /// <summary>
        /// A call with no arguments binds here, since C# prefers the overload without defaulted
        /// parameters, so the button keeps its default font and has no text.
        /// </summary>
        public FontAwesomeButton()
        {
        }

        public FontAwesomeButton(string fontAwesomeButton = null)
        {
            this.FontFamily = Typeface;
            this.Text = fontAwesomeButton;
        }

        /// <summary>
        /// Each value is a single character from the Unicode private-use range, which shows as an
        /// icon only when drawn in the FontAwesome font.
        /// </summary>
        public static class Icon
        {
            public static readonly string Gear = "\uf013";
            public static readonly string Globe = "\uf0ac";
            public static readonly string MobilePhone = "\uf10b";
            public static readonly string Trash = "\uf1f8";
            public static readonly string TrashO = "\uf014";
            public static readonly string Plus = "\uf067";
            public static readonly string Minus = "\uf068";
            public static readonly string InfoIcon = "\uf05A";
            public static readonly string EllipsisH = "\uf141";
            public static readonly string EllipsisV = "\uf142";
            public static readonly string ListUl = "\uf0cA";
            public static readonly string MapLayers = "\uf5fd";
            public static readonly string UserLocation = "\uf601";
        }
    }
}
