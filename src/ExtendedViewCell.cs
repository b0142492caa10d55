/*
 * A ViewCell with one bindable Color, SelectedBackgroundColor, defaulting to Transparent; the
 * property only wraps GetValue and SetValue, so bindings, styles and code all share one stored
 * value.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class ExtendedViewCell : Xamarin.Forms.ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExtendedViewCell), Color.Transparent);

        public Color SelectedBackgroundColor
        {
            get
            {
                return (Color)GetValue(SelectedBackgroundColorProperty);
            }
            set
            {
                SetValue(SelectedBackgroundColorProperty, value);
            }
        }
    }
}
