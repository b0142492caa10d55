// Plain stand-in for the Android.Views, Android.Widget and Android.Graphics(.Drawables) members
// (Mono.Android) that ListImageCellRenderer sets: a view tree keeping only what the renderer reads.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public class Paint
    {
        public Color Color { get; set; }

        public void Set(Paint src)
        {
            Color = src.Color;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class ShapeDrawable : Drawable
    {
        public Paint Paint { get; } = new Paint();
        public void SetIntrinsicHeight(int height)
        {
        }
    }
}

namespace Android.Views
{
    public enum GravityFlags
    {
        CenterVertical = 16
    }

    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    public class View
    {
        public View(Context context)
        {
        }

        public ViewStates Visibility { get; set; }
        /// <summary>
        /// Starts as wrap content in both directions. On Android, LayoutParameters stays null until
        /// the view is added to a parent or given one.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-2, -2);

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child)
        {
            children.Add(child);
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public class LayoutParams
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public int DividerPadding { get; set; }

        public void SetGravity(GravityFlags gravity)
        {
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
    }

    public class ImageView : View
    {
        public enum ScaleType
        {
            FitCenter
        }

        public ImageView(Context context) : base(context)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public float TextSize { get; set; }
        public GravityFlags Gravity { get; set; }
        /// <summary>
        /// SetTextColor, SetPadding and SetGravity keep nothing, so what the renderer sets through
        /// them cannot be read back from these views.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }
    }
}
