// Plain stand-in for Xamarin.Forms.Platform.Android: the activity that loads the Forms app,
// Forms.Init (installs the platform of FormsPlatform.cs), the image cell renderer and the
// colour and font conversions that src calls.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;
using XApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            FormsPlatform.Install();
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        /// <summary>The app handed to LoadApplication; the phone shows its pages.</summary>
        public XApplication App { get; private set; }

        protected void LoadApplication(XApplication application)
        {
            App = application;
            FormsPlatform.Attach(application);
        }
    }

    public class ImageCellRenderer
    {
        /// <summary>An image beside a column of the cell's text and detail.</summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var textCell = item as TextCell;
            var text = new LinearLayout(context);
            text.AddView(new TextView(context) { Text = textCell?.Text });
            text.AddView(new TextView(context) { Text = textCell?.Detail });
            var cell = new LinearLayout(context);
            cell.AddView(new ImageView(context));
            cell.AddView(text);
            return cell;
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            return new AColor(ToByte(self.R), ToByte(self.G), ToByte(self.B), ToByte(self.A));
        }

        private static byte ToByte(double value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);
        }
    }

    public static class FontExtensions
    {
        public static float ToScaledPixel(this Font self)
        {
            return (float)(self.UseNamedSize ? Device.GetNamedSize(self.NamedSize, typeof(Label), false) : self.FontSize);
        }
    }
}
