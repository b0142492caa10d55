using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Newtonsoft.Json;

namespace DorneNor.Shared
{
    /// <summary>
    /// A parking zone the user picked, identified by ticket code and company division code, with
    /// the time it was picked. The zone list shows the stored ones as favourites.
    /// </summary>
    public class LastPickedItem
    {
        /// <summary>Key of the parking zones' list in BlobCache.UserAccount.</summary>
        private const string Key = "lastPickedItems";

        /// <summary>How many picked zones are kept.</summary>
        private const int MaxItems = 3;

        public string TicketCode { get; set; }
        public string CompanyDivisionCode { get; set; }
        public DateTime Date { get; set; }

        public LastPickedItem(string ticketCode, string companyDivisionCode) : this(ticketCode, DateTime.Now, companyDivisionCode)
        {
        }

        [JsonConstructor]
        public LastPickedItem(string ticketCode, DateTime date, string companyDivisionCode)
        {
            TicketCode = ticketCode;
            Date = date;
            CompanyDivisionCode = companyDivisionCode;
        }

        /// <summary>
        /// The stored list of picked parking zones; an empty list when nothing is stored.
        /// </summary>
        public static async Task<List<LastPickedItem>> Get()
        {
            List<LastPickedItem> items = await BlobCache.UserAccount.GetObject<List<LastPickedItem>>(Key)
                                                  .FirstOrDefaultAsync()
                                                  .Catch(Observable.Return(new List<LastPickedItem>()));
            return items ?? new List<LastPickedItem>();
        }

        /// <summary>
        /// Adds newItem to items and stores the list: an entry for the same zone is replaced and
        /// the oldest entries are dropped, so the three newest picks are kept.
        /// </summary>
        public static async Task Save(List<LastPickedItem> items, LastPickedItem newItem)
        {
            items = items ?? new List<LastPickedItem>();
            items.RemoveAll(item => item.TicketCode == newItem.TicketCode && item.CompanyDivisionCode == newItem.CompanyDivisionCode);
            items.Sort((a, b) => DateTime.Compare(a.Date, b.Date));
            while (items.Count > MaxItems - 1)
            {
                items.RemoveAt(0);
            }
            items.Add(newItem);

            await BlobCache.UserAccount.Invalidate(Key);
            await BlobCache.UserAccount.InsertObject<List<LastPickedItem>>(Key, items);
            await BlobCache.UserAccount.Flush();
        }
    }
}
