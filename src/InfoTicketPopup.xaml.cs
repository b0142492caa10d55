/*
 * Shows the given PaidParking through XAML bindings in a popup and closes it when the XAML-wired
 * close handler runs.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;

namespace DorneNor.Shared
{
    public partial class InfoTicketPopup : PopupPage
    {
        private PaidParking Model;
        public InfoTicketPopup(PaidParking model = null)
        {
            InitializeComponent();
            Model = model;
            // The model becomes the binding source; a null model leaves bindings without a source.
            BindingContext = Model;
        }

        private void OnCloseInfoPopUp(object sender, EventArgs e)
        {
            // Pops the topmost popup with animation, without awaiting it.
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
