/*
 * Reads and writes the page's per-user state in the Akavache UserAccount cache. Each read is
 * guarded by Catch, so a missing or unreadable entry falls back to a default instead of throwing.
 * UpdateLastPickedItems keeps a short, de-duplicated list of recent ticket and division picks, and
 * updateOfferings serves ticket offerings from cache or fetches them and caches them until
 * midnight. cancelNotifications schedules or clears three reminder notifications. retrieveZones
 * wipes the whole cache when the given zone date is at least as new as the zonesUpdatedDate that
 * updateOfferings stores, which forces the next updateOfferings call to fetch again.
 */
using DorneNor.Shared.Standard;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorneNor.Shared.Helpers;
using Plugin.Geolocator;
using Akavache;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace DorneNor.Shared
{
	public partial class StartParkingView : SideBarPage
	{
        public enum ScreenState
        {
            FirstStart,
            HasOngoingSession,
            NoOngoingSessions,
            PrepareToStart,
            PrepareToStop
        }

        /// <summary>
        /// Records a pick in three steps: any entry with the same ticket and division code is
        /// dropped, the list is trimmed to its two oldest-removed survivors, and the new item is
        /// appended, so at most three entries are stored.
        /// </summary>
        private async Task UpdateLastPickedItems(string ticketCode, string companyDivisionCode)
        {
            LastPickedItem addItem = new LastPickedItem(ticketCode, DateTime.Now, companyDivisionCode);

            // A failed read, such as no list stored yet, yields an empty list through Catch, so
            // the new item is still saved.
            List<LastPickedItem> lastPickedItems = await BlobCache.UserAccount.GetObject<List<LastPickedItem>>("lastPickedItems")
                                  .FirstOrDefaultAsync()
                                  .Catch(Observable.Return(new List<LastPickedItem>()));

            LastPickedItem sameItem = null;

            if (lastPickedItems != null)
            {
                foreach (LastPickedItem item in lastPickedItems)
                {
                    if (item.TicketCode.Equals(addItem.TicketCode) && item.CompanyDivisionCode.Equals(addItem.CompanyDivisionCode))
                    {
                        sameItem = item;
                        break;
                    }
                }

                // Dropping the earlier copy moves a repeated pick to the end with its new
                // timestamp instead of storing it twice.
                if(sameItem != null)
                    lastPickedItems.Remove(sameItem);

                // Runs Count - 2 times, each pass removing the entry with the earliest Date. For
                // example, five stored items give passes at i = 5, 4, 3, leaving two before the
                // new item is added. Only dates earlier than now can count as oldest; if none is
                // earlier, oldestItem stays null and that pass removes nothing.
                for (int i = lastPickedItems.Count; i > 2; i--)
                {
                    DateTime oldestDateTime = DateTime.Now;
                    LastPickedItem oldestItem = null;

                    foreach (LastPickedItem item in lastPickedItems)
                    {
                        if(DateTime.Compare(item.Date, oldestDateTime) < 0)
                        {
                            oldestDateTime = item.Date;
                            oldestItem = item;
                        }
                    }

                    lastPickedItems.Remove(oldestItem);
                }

                lastPickedItems.Add(addItem);

                // The stored list is replaced, and Flush then pushes the pending writes to storage
                // before the method completes.
                await BlobCache.UserAccount.Invalidate("lastPickedItems");
                await BlobCache.UserAccount.InsertObject<List<LastPickedItem>>("lastPickedItems", lastPickedItems);
                await BlobCache.UserAccount.Flush();
            }
        }

        /// <summary>
        /// Returns the offerings list, which can be null when the cache has none and the request
        /// returns none. Along the way it shows the auto-stop alert for the offering that matches
        /// the currently selected zone.
        /// </summary>
        private async Task<List<AppOffering>> updateOfferings()
        {
            // Catch turns a missing or unreadable entry into null, and the next check treats null
            // the same as an empty list.
            List<AppOffering> ticketOfferings = await BlobCache.UserAccount.GetObject<List<AppOffering>>("ticketOfferings")
                                                   .FirstOrDefaultAsync()
                                                   .Catch(Observable.Return<List<AppOffering>>(null));

            if (ticketOfferings == null || ticketOfferings.Count == 0)
            {
                RequestSender requestSender = new RequestSender();
                var response = await requestSender.sendOfferingsRequest(ProductType.REGULAR);
                // The fetched list is used for this call whatever the result code; only a
                // successful response is cached.
                ticketOfferings = response.ticketOfferings;

                if(response.resultCode.resultCode == InternalResultCode.SUCCESS)
                {
                    // The expiry is the time left until the next midnight. A call at 22:30 caches
                    // for 1 h 30 min, so the offerings are fetched again at least once per day.
                    await BlobCache.UserAccount.InsertObject("ticketOfferings", ticketOfferings, DateTime.Today
                        .AddDays(1) - DateTime.Now);
                    // retrieveZones compares incoming zone dates against this timestamp.
                    await BlobCache.UserAccount.InsertObject("zonesUpdatedDate", DateTime.Now.ToLocalTime());
                }
            }

            if (ticketOfferings != null)
            {
                foreach (AppOffering offering in ticketOfferings)
                {
                    // Matches on both the ticket code and the company division code from Settings;
                    // the first match ends the loop.
                    if (offering.ticketCode == Settings.Zone && offering.companyDivisionCode == Settings.ZoneCompanyCode)
                    {
                        // A non-null result is the alert text to display; null means no alert is
                        // shown.
                        string autoStopAlertMessageString = ZoneView.SelectListItem(offering, false);
                        if (autoStopAlertMessageString != null)
                        {
                            await DisplayAlert(Localization.AutoStopTitle, autoStopAlertMessageString, "Ok");
                        }
                        break;
                    }
                }
            }
            
            return ticketOfferings;
        }

        /// <summary>
        /// With reminders enabled, it schedules notifications 101, 102 and 103 for seven days,
        /// fourteen days and one month from now. With reminders disabled, it cancels all three.
        /// Android goes through the ILocalNotifier dependency service and other platforms through
        /// the LocalNotifications plugin. Because it is async void, callers cannot await it or
        /// observe its exceptions.
        /// </summary>
        private async void cancelNotifications()
        {
            if (Settings.ReminderNotificationEnabled)
            {
                // The flag is written below with a one-month expiry. Once it expires, the read
                // fails and Catch supplies false.
                bool isReminderSet = await BlobCache.UserAccount.GetObject<bool>("isRreminderSet").FirstOrDefaultAsync().Catch(Observable.Return(false));

                if (isReminderSet)
                {
                    // Only 101 is cancelled before all three are scheduled again, so the seven-day
                    // reminder restarts from now.
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        DependencyService.Get<ILocalNotifier>().Cancel(101);
                    }
                    else
                    {
                        Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(101);
                    }
                }

                if (Device.RuntimePlatform.Equals("Android"))
                {
                    LocalNotification localNotification = new LocalNotification
                    {
                        Text = Localization.NotificationMessage,
                        Title = Localization.NotificationTitle,
                        Id = 101,
                        NotifyTime = DateTime.Now.AddDays(7)
                    };

                    DependencyService.Get<ILocalNotifier>().Notify(localNotification);
                    // The same notification object is reused, with only Id and NotifyTime changed
                    // before each Notify call.
                    localNotification.Id = 102;
                    localNotification.NotifyTime = DateTime.Now.AddDays(14);
                    DependencyService.Get<ILocalNotifier>().Notify(localNotification);
                    localNotification.Id = 103;
                    localNotification.NotifyTime = DateTime.Now.AddMonths(1);
                    DependencyService.Get<ILocalNotifier>().Notify(localNotification);

                }
                else
                {
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Show(Localization.NotificationTitle, Localization.NotificationMessage, 101, DateTime.Now.AddDays(7));
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Show(Localization.NotificationTitle, Localization.NotificationMessage, 102, DateTime.Now.AddDays(14));
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Show(Localization.NotificationTitle, Localization.NotificationMessage, 103, DateTime.Now.AddMonths(1));
                }

                // Expires after one month, the same span as the last scheduled reminder.
                await BlobCache.UserAccount.InsertObject<bool>("isRreminderSet", true, DateTime.Now.AddMonths(1));
            }
            else
            {
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    DependencyService.Get<ILocalNotifier>().Cancel(101);
                    DependencyService.Get<ILocalNotifier>().Cancel(102);
                    DependencyService.Get<ILocalNotifier>().Cancel(103);
                }
                else
                {
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(101);
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(102);
                    Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(103);
                }

                // Stored without an expiry, unlike the true value above.
                await BlobCache.UserAccount.InsertObject<bool>("isRreminderSet", false);
            }
        }

        /// <summary>
        /// The parameter is a Unix timestamp converted by Utils.FromUnixTime. Any of three cases
        /// clears every UserAccount entry, including picked items, offerings and the reminder flag:
        /// a value of 0, a timestamp at or after the cached zonesUpdatedDate, or no cached date at
        /// all, since DateTime.MinValue is below any converted time.
        /// </summary>
        private async void retrieveZones(long zonesUpdatedDate)
        {
            DateTime cachedZonesUpdatedDate = await BlobCache.UserAccount.GetObject<DateTime>("zonesUpdatedDate").FirstOrDefaultAsync().Catch(Observable.Return(DateTime.MinValue));

            if (zonesUpdatedDate == 0 || Utils.FromUnixTime(zonesUpdatedDate) >= cachedZonesUpdatedDate)
                await BlobCache.UserAccount.InvalidateAll();
        }
    }
}
