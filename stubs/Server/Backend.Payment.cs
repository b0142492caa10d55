// Replacement backend: the payment messages (payment method and invoice delivery, add and remove a
// card) and the payment provider stand-in's card page: loading it adds the card and redirects to
// Success.html, a refused card (a customer's "providerCard" that the provider declines) to
// Failure.html. The personal number and e-mail (APP_UPDATE_CUSTOMER_DETAILS_REQUEST) and the
// history are answered in Backend.LongTerm.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace DorneNor.Server
{
    public partial class Backend
    {
        // The card the provider's test environment declines.
        const string DeclinedCard = "4000000000000002";
        readonly Dictionary<string, JObject> cardSessions = new Dictionary<string, JObject>();

        partial void RegisterPaymentHandlers()
        {
            handlers["APP_UPDATE_PAYMENT_DETAILS_REQUEST"] = ForCustomer(UpdatePaymentDetails);
            pages["/card"] = CardPage;
            pages["/Success.html"] = context => Write(context.Response, 200, "<html><body>Kortet är registrerat.</body></html>", "text/html");
            pages["/Failure.html"] = context => Write(context.Response, 200, "<html><body>Kortet kunde inte registreras.</body></html>", "text/html");
        }

        Answer UpdatePaymentDetails(JObject m, JObject c)
        {
            var info = (JObject)CustomerDetails(c)["paymentInfo"];
            switch ((string)m["action"])
            {
                case "ADD_CARD":
                    var session = Guid.NewGuid().ToString("N");
                    cardSessions[session] = c;
                    info["url"] = BaseUrl + "/card?session=" + session;
                    return Ok("APP_UPDATE_PAYMENT_DETAILS_RESPONSE", info);
                case "REMOVE_CARD":
                    info["cardRemoved"] = c.Remove("maskedCardNumber");
                    info.Remove("maskedCardNumber");
                    return Ok("APP_UPDATE_PAYMENT_DETAILS_RESPONSE", info);
                case "PREFER_CARD":
                    c["preferredPaymentMethod"] = "Card";
                    break;
                case "PREFER_INVOICE":
                    c["preferredPaymentMethod"] = "Invoice";
                    c["invoiceDeliveryType"] = (string)m["invoiceDeliveryType"] ?? "PAPER";
                    break;
                default:
                    return Error("INVALID_REQUEST", m);
            }
            return Ok("APP_UPDATE_CUSTOMER_DETAILS_RESPONSE", CustomerDetails(c));
        }

        // The provider's card page for an ADD_CARD session: the card the customer enters (here the
        // customer's providerCard, else the provider's accepted test card) is added unless refused.
        void CardPage(HttpListenerContext context)
        {
            var session = context.Request.QueryString["session"] ?? "";
            var added = false;
            lock (stateLock)
            {
                JObject c;
                if (cardSessions.TryGetValue(session, out c))
                {
                    cardSessions.Remove(session);
                    var number = (string)c["providerCard"] ?? "4242424242424242";
                    added = number != DeclinedCard && Luhn(number);
                    if (added)
                    {
                        c["maskedCardNumber"] = "**** **** **** " + number.Substring(number.Length - 4);
                    }
                    Save();
                }
            }
            Log("card page: " + (added ? "card added" : "card refused"));
            context.Response.Redirect(BaseUrl + (added ? "/Success.html" : "/Failure.html"));
            context.Response.Close();
        }

        // The check digit of a card or personal number (Luhn).
        static bool Luhn(string digits)
        {
            var sum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var d = digits[digits.Length - 1 - i] - '0';
                if (d < 0 || d > 9)
                {
                    return false;
                }
                d = i % 2 == 1 ? (d * 2 > 9 ? d * 2 - 9 : d * 2) : d;
                sum += d;
            }
            return digits.Length > 0 && sum % 10 == 0;
        }
    }
}
