// Working replacement for XLabs' CustomRadioButton: a button whose tap checks it. Id is its index in
// the group (it hides the element's Guid Id, as the app reads an int).
using System;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class CustomRadioButton : Button
    {
        private bool isChecked;

        public CustomRadioButton()
        {
            Clicked += (sender, e) => Checked = true;
        }

        internal event EventHandler CheckedChanged;

        public new int Id { get; set; }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    OnPropertyChanged();
                    CheckedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
