/*
 * Shows a review request: declining saves the current time as ticks, accepting opens the store
 * review page chosen by the constructor's platform flag and marks the review done; both handlers
 * then close the popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Plugin.StoreReview;

namespace DorneNor.Shared
{
    public partial class ReviewPopup : PopupPage
    {
        /// <summary>
        /// Set once in the constructor and read only by the submit handler to choose the store
        /// identifier.
        /// </summary>
        bool isAndroid;

        public ReviewPopup(bool isAndroid)
        {
            InitializeComponent();
            this.isAndroid = isAndroid;
        }

        void OnInfoPopupCloseCancel(Object sender, EventArgs e)
        {
            // Saved as DateTime ticks, a long, rather than as a DateTime value.
            Settings.ReviewCounterStartedApp = DateTime.Now.Ticks;
            PopupNavigation.Instance.PopAsync();
        }

        void OnInfoPopupCloseSubmit(Object sender, EventArgs e)
        {
            if (isAndroid)
            {
                CrossStoreReview.Current.OpenStoreReviewPage("se.zalrero.parking");
            }
            else
            {
                CrossStoreReview.Current.OpenStoreReviewPage("YOUR_APP_STORE_ID");
            }
            // Set whichever branch ran.
            Settings.ReviewIsDone = true;
            PopupNavigation.Instance.PopAsync();
        }
    }
}
