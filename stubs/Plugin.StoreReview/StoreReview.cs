// Plain stand-in for Plugin.StoreReview: opening the store page is written to the phone's log.
using Android.Util;

namespace Plugin.StoreReview
{
    public class CrossStoreReview
    {
        public static CrossStoreReview Current { get; } = new CrossStoreReview();

        public void OpenStoreReviewPage(string appId)
        {
            Log.Info("StoreReview", "store page " + appId);
        }
    }
}
