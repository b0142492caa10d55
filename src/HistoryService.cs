/*
 * Sends a history-summary request for the parking app that covers all product types. A failed
 * response becomes an exception whose text is the response message. Otherwise the message is read
 * as TicketsHistory JSON, and its tickets are returned newest ValidFrom first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DorneNor.Shared
{
    /// <summary>
    /// Fetches the user's history of parkings and charges (all product types), newest first.
    /// </summary>
    public class HistoryService : RestServiceBase
    {
        public async Task<List<PaidParking>> GetHistory()
        {
            var response = await CreateRequest(MessageType.APP_GET_HISTORICAL_SUMMARY_FOR_USER_REQUEST, MessageService.APP)
            .Body(CreateBody()
                .ExtendWith("companyDivisionGroupCode", "PARKING-APP")
                .ExtendWith("allProductTypes", true)
            )
            .Send();

            if (!response.ok)
            {
                throw new Exception(response.message);
            }

            var history = JsonConvert.DeserializeObject<TicketsHistory>(response.message);
            // A missing body or ticket list gives an empty list, so callers never receive null.
            if (history == null || history.PurchasedTickets == null)
            {
                return new List<PaidParking>();
            }
            return history.PurchasedTickets.OrderByDescending(p => p.ValidFrom).ToList();
        }
    }
}
