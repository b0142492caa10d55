/*
 * Holds a card in memory and either returns it or throws NoCreditCardSetError when none is held;
 * also defines the exception types used for service failures.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class MockPaymentCardService
    {
        PaymentCard currentCard;

        public async Task<PaymentCard> GetCurrent()
        {
            if (currentCard != null) return currentCard;
            throw new NoCreditCardSetError();
        }

        /// <summary>
        /// Clears the held card and returns an already completed task, so awaiting it never waits.
        /// </summary>
        public Task Remove()
        {
            this.currentCard = null;

            return Task.FromResult(true);
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(string msg) : base(msg)
        {

        }
    }

    public class NoCreditCardSetError : ServiceException
    {
        public NoCreditCardSetError(string msg = "There is no credit card attached to this user") : base(msg)
        {

        }
    }
}
