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
        public static readonly BindableProperty BackButtonImageSourceProperty = BindableProperty.Create(nameof(BackButtonImageSource),
            typeof(ImageSource), typeof(FluentActionButton), null);
        public static readonly BindableProperty ActionTextColorProperty = BindableProperty.Create(nameof(ActionTextColor),
            typeof(Color), typeof(FluentActionButton), Color.Default);
        public static readonly BindableProperty ActionButtonColorProperty = BindableProperty.Create(nameof(ActionButtonColor),
            typeof(Color), typeof(FluentActionButton), Color.Default);
        public static readonly BindableProperty BackButtonColorProperty = BindableProperty.Create(nameof(BackButtonColor),
            typeof(Color), typeof(FluentActionButton), Color.Default);
        public static readonly BindableProperty BackActionTextColorProperty = BindableProperty.Create(nameof(BackActionTextColor),
            typeof(Color), typeof(FluentActionButton), Color.Default);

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

        public ImageSource BackButtonImageSource
        {
            get { return (ImageSource)GetValue(BackButtonImageSourceProperty); }
            set { SetValue(BackButtonImageSourceProperty, value); }
        }

        public Color ActionTextColor
        {
            get { return (Color)GetValue(ActionTextColorProperty); }
            set { SetValue(ActionTextColorProperty, value); }
        }

        public Color ActionButtonColor
        {
            get { return (Color)GetValue(ActionButtonColorProperty); }
            set { SetValue(ActionButtonColorProperty, value); }
        }

        public Color BackButtonColor
        {
            get { return (Color)GetValue(BackButtonColorProperty); }
            set { SetValue(BackButtonColorProperty, value); }
        }

        public Color BackActionTextColor
        {
            get { return (Color)GetValue(BackActionTextColorProperty); }
            set { SetValue(BackActionTextColorProperty, value); }
        }
    }
}
