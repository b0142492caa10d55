/*
 * Fetches history from the registered HistoryService and replaces the contents of HistoryList,
 * which the screen binds to directly, then announces that IsEmpty may have changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    /// <summary>
    /// The user's past parkings and charges, newest first, for HistoryScreen.
    /// </summary>
    public class HistoryViewModel : BaseViewModel
    {
        public ObservableCollection<PaidParking> HistoryList { get; } = new ObservableCollection<PaidParking>();

        public bool IsEmpty => HistoryList.Count == 0;

        public async Task Init()
        {
            // The fetch comes before Clear, so if it throws, the old rows stay.
            List<PaidParking> history = await DependencyService.Get<HistoryService>().GetHistory();

            HistoryList.Clear();
            foreach (PaidParking parking in history)
            {
                HistoryList.Add(parking);
            }
            OnPropertyChanged("IsEmpty");
        }
    }
}
