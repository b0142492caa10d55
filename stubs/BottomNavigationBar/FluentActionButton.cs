// Working replacement for the BottomNavigationBar package's FluentActionButton: a button that runs
// ActionButtonCommand when tapped and keeps the looks the XAML sets.
using System.Windows.Input;
using Xamarin.Forms;

namespace BottomNavigationBar
{
    public class FluentActionButton : Button
    {
        public static readonly BindableProperty ActionButtonCommandProperty = BindableProperty.Create(nameof(ActionButtonCommand),
            typeof(ICommand), typeof(FluentActionButton), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FluentActionButton)bindable).Command = (ICommand)newValue);
        public static readonly BindableProperty ActionImageSourceProperty = BindableProperty.Create(nameof(ActionImageSource),
            typeof(ImageSource), typeof(FluentActionButton), null);

        public ICommand ActionButtonCommand
        {
            get { return (ICommand)GetValue(ActionButtonCommandProperty); }
            set { SetValue(ActionButtonCommandProperty, value); }
        }

        public ImageSource ActionImageSource
        {
            get { return (ImageSource)GetValue(ActionImageSourceProperty); }
            set { SetValue(ActionImageSourceProperty, value); }
        }

        public ImageSource BackButtonImageSource { get; set; }

        public Color ActionTextColor { get; set; }

        public Color ActionButtonColor { get; set; }

        public Color BackButtonColor { get; set; }

        public Color BackActionTextColor { get; set; }
    }
}
