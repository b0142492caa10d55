// Working replacement for XLabs' BindableRadioGroup: a StackLayout with one CustomRadioButton per
// item of ItemsSource; checking one unchecks the others and raises CheckedChanged with its index.
using System;
using System.Collections;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class BindableRadioGroup : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(BindableRadioGroup), null,
            propertyChanged: (bindable, oldValue, newValue) => ((BindableRadioGroup)bindable).CreateButtons());

        // The sender is the CustomRadioButton that was checked.
        public event EventHandler<int> CheckedChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private void CreateButtons()
        {
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            int index = 0;
            foreach (object item in ItemsSource)
            {
                CustomRadioButton button = new CustomRadioButton { Id = index++, Text = item?.ToString() };
                button.CheckedChanged += OnButtonCheckedChanged;
                Children.Add(button);
            }
        }

        private void OnButtonCheckedChanged(object sender, EventArgs e)
        {
            CustomRadioButton checkedButton = (CustomRadioButton)sender;
            if (!checkedButton.Checked)
            {
                return;
            }
            foreach (View child in Children)
            {
                if (child != checkedButton && child is CustomRadioButton other)
                {
                    other.Checked = false;
                }
            }
            CheckedChanged?.Invoke(checkedButton, checkedButton.Id);
        }
    }
}
