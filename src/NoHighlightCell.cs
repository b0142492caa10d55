/*
 * A ViewCell with a bindable AllowHighlight flag, default true, stored through GetValue and
 * SetValue; nothing in this class reads it.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
	public class NoHighlightCell: Xamarin.Forms.ViewCell
	{
		public NoHighlightCell()
		{
		}
		public static readonly BindableProperty AllowHighlightProperty = BindableProperty.Create(nameof(AllowHighlight),typeof(bool),typeof(NoHighlightCell),true);


		public bool AllowHighlight
		{
			get => (bool)GetValue(AllowHighlightProperty);
			set => SetValue(AllowHighlightProperty, value);
        }
    }
}
