using System.Collections.Generic;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// A list of companies, one row per Company showing its name in the given text colour.
    /// </summary>
    public class CompanyListView : ListView
    {
        public CompanyListView(List<Company> companies, Xamarin.Forms.Color textColor)
        {
            this.ItemsSource = companies;
            this.BackgroundColor = Color.White.ToFormsColor();

            this.ItemTemplate = new DataTemplate(() =>
            {
                Label nameLabel = new FixedSizeLabel(18f) { TextColor = textColor };
                nameLabel.SetBinding(Label.TextProperty, "name");

                var viewCellStack = new StackLayout { Padding = new Thickness(15, 10) };
                viewCellStack.Children.Add(nameLabel);

                return new ViewCell { View = viewCellStack };
            });
        }
    }
}
