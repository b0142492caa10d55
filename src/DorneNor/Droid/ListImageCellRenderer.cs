/*
 * Customizes the Android row that Xamarin.Forms builds for each image cell. The base renderer
 * creates the row first, then this code restyles its children by position: it resizes the icon,
 * vertically centers and enlarges the title, and hides the detail line. It also replaces the
 * owning list's divider with a 1-pixel, fully transparent one.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AWidget = Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

using Xamarin.Forms.Internals;

namespace DorneNor.Droid
{
    public class ListImageCellRenderer : ImageCellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent, Context context)
        {
            // The cast and child indexes below depend on the base renderer returning a
            // LinearLayout that holds the image at index 0 and a text LinearLayout at index 1,
            // with the title before the detail inside it.
            var cell = (LinearLayout)base.GetCellCore(item, convertView, parent, context);
            cell.SetPadding(20, 30, 0, 30);
            cell.DividerPadding = 50;

            var divider = new ShapeDrawable();
            divider.SetIntrinsicHeight(1);
            divider.Paint.Set(new Paint { Color = Color.FromHex("00FFFFFF").ToAndroid() });
            if (parent is AWidget.ListView) { ((AWidget.ListView)parent).Divider = divider; ((AWidget.ListView)parent).DividerHeight = 1; }

            var icon = (ImageView)cell.GetChildAt(0);
            icon.SetScaleType(ImageView.ScaleType.FitCenter);
            icon.LayoutParameters.Width = 60;
            icon.LayoutParameters.Height = 60;

            var text = (LinearLayout)cell.GetChildAt(1);
            text.SetGravity(GravityFlags.CenterVertical);

            var title = (TextView)text.GetChildAt(0);
            title.SetTextColor(Color.White.ToAndroid());
            title.TextSize = Font.SystemFontOfSize(NamedSize.Large).ToScaledPixel() * 1.25f;

            title.Gravity = GravityFlags.CenterVertical;
            title.SetTextColor(Color.FromHex("000000").ToAndroid());

            var detail = (TextView)text.GetChildAt(1);
            detail.Visibility = ViewStates.Gone;

            return cell;
        }
    }
}
