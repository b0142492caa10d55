/*
 * Page whose Title and Icon follow the same-named properties on its binding context.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class BaseView : ContentPage
    {
        public BaseView()
        {
            SetBinding(Page.TitleProperty, new Binding("Title"));
            SetBinding(Page.IconProperty, new Binding("Icon"));
        }
    }
}
