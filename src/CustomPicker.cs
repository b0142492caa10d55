/*
 * Extends the Xamarin.Forms picker with an Image string property that is bindable one-way and
 * defaults to an empty string.
 */
using Xamarin.Forms;

namespace DorneNor.Shared {
    public class CustomPicker : Picker {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create("Image", typeof(string), typeof(CustomPicker), string.Empty, BindingMode.OneWay);

        public string Image {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
