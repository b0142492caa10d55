// Working replacement for Rg.Plugins.Popup's PopupNavigation: the stack of open popups, the last one
// on top. The phone shows the top entry of PopupStack.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        private readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { return popupStack.AsReadOnly(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page.Parent == null && Application.Current != null)
            {
                page.Parent = Application.Current;
            }
            popupStack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (popupStack.Count == 0)
            {
                return Task.FromException(new InvalidOperationException("No popup is open."));
            }
            Remove(popupStack[popupStack.Count - 1]);
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            while (popupStack.Count > 0)
            {
                Remove(popupStack[popupStack.Count - 1]);
            }
            return Task.CompletedTask;
        }

        // Like an animated removal on the phone, the page leaves the stack after the caller's
        // current step, so a caller may walk PopupStack by index while removing.
        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            await Task.Yield();
            Remove(page);
        }

        internal void Remove(PopupPage page)
        {
            if (popupStack.Remove(page))
            {
                page.SendDisappearing();
            }
        }
    }
}
