namespace DorneNor.Shared
{
    /// <summary>
    /// The app's palette. Inside namespace DorneNor.Shared this type is what "Color" names, ahead
    /// of Xamarin.Forms.Color from a using; ToFormsColor gives the colour a view takes, and FromHex
    /// hands on to Xamarin.Forms for the files that give a colour by its hex code.
    /// </summary>
    public sealed class Color
    {
        public static readonly Color White = new Color("#FFFFFF");
        public static readonly Color Black = new Color("#000000");
        public static readonly Color Gray = new Color("#808080");
        public static readonly Color LightGray = new Color("#D3D3D3");
        public static readonly Color Red = new Color("#D32F2F");
        public static readonly Color Blue = new Color("#1E88E5");
        public static readonly Color Transparent = new Color("#00FFFFFF");
        public static readonly Color Background = new Color("#EEEEEE");
        public static readonly Color StartParkingButton = new Color("#0F6967");
        public static readonly Color StopParkingButton = new Color("#990000");
        public static readonly Color DarkGrayButton = new Color("#4A4A4A");
        public static readonly Color BlueItem = new Color("#0D8180");
        public static readonly Color Link = new Color("#0645AD");
        public static readonly Color GreenStatus = new Color("#4DAFAA");
        public static readonly Color RedStatus = new Color("#D32F2F");
        public static readonly Color YellowStatus = new Color("#F2C200");
        public static readonly Color BlueStatus = new Color("#1E88E5");

        private readonly string hex;

        private Color(string hex)
        {
            this.hex = hex;
        }

        public Xamarin.Forms.Color ToFormsColor()
        {
            return Xamarin.Forms.Color.FromHex(hex);
        }

        public static Xamarin.Forms.Color FromHex(string hex)
        {
            return Xamarin.Forms.Color.FromHex(hex);
        }
    }
}
