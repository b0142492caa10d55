// Replacement backend: the long-term tab. The LONG_TERM offerings (seed.json "longTermOfferings";
// the first IS_PERMIT offering of a division carries the division's "permitRules"), each
// customer's permits (customer["permits"]) and long-term tickets (customer["tickets"]), permit
// applications decided by those rules, 30-day parking under a permit with its recurring payment,
// plate changes, and the customer-details update (personal number, e-mail).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace DorneNor.Server
{
    public partial class Backend
    {
        IEnumerable<JObject> LongTermOfferings { get { return Seed["longTermOfferings"].OfType<JObject>(); } }

        partial void RegisterLongTermHandlers()
        {
            // A zone code asks for the offerings of that zone, none for all of them.
            offerings["LONG_TERM"] = m => LongTermOfferings
                .Where(o => (string)m["zoneCode"] == null || o["zones"].Any(z => (string)z["code"] == (string)m["zoneCode"]))
                .Select(o => LongTermOffering(o));
            handlers["APP_GET_HISTORICAL_SUMMARY_FOR_USER_REQUEST"] = ForCustomer(HistoricalSummary);
            handlers["APP_RESIDENTIAL_PARKING_APPLICATION_REQUEST"] = ForCustomer(PermitApplication);
            handlers["APP_RESIDENTIAL_PARKING_MANUAL_APPLICATION_REQUEST"] = ManualPermitApplication;
            handlers["SUBSCRIPTION_CANCEL_REQUEST"] = CancelSubscription;
            handlers["APP_CHANGE_REGISTRATION_NUMBER_ON_TICKET_REQUEST"] = ForCustomer(ChangeTicketPlate);
            handlers["APP_UPDATE_CUSTOMER_DETAILS_REQUEST"] = ForCustomer(UpdateCustomerDetails);
            // Long-term orders (session NO) and long-term zones go to LongTermTicket and
            // LongTermPrice; the rest to the parking area's handlers, registered before these.
            var parkingTicket = handlers["APP_TICKET_REQUEST"];
            handlers["APP_TICKET_REQUEST"] = ForCustomer((m, c) => ((string)m["session"] == "NO" ? LongTermTicket(m, c) : null) ?? parkingTicket(m));
            var parkingPrice = handlers["APP_PRICE_INFO_REQUEST"];
            handlers["APP_PRICE_INFO_REQUEST"] = m => LongTermPrice(m) ?? parkingPrice(m);
        }

        // An offering as the app reads it: the seed entry without its rules, with its occupancy.
        JObject LongTermOffering(JObject o)
        {
            var offering = (JObject)o.DeepClone();
            offering.Remove("permitRules");
            offering["occupancy"] = Customers.OfType<JObject>().SelectMany(LongTermTickets).Count(t => (string)t["ticketCode"] == (string)o["ticketCode"] && (long)t["validUntil"] > Now());
            return offering;
        }

        // Permit times as the app parses them: local time text.
        static string LocalTime(JToken ms)
        {
            return ms == null || ms.Type == JTokenType.Null ? null : DateTimeOffset.FromUnixTimeMilliseconds((long)ms).LocalDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        static IEnumerable<JObject> Items(JObject customer, string list)
        {
            return (customer[list] as JArray ?? new JArray()).OfType<JObject>();
        }

        static IEnumerable<JObject> LongTermTickets(JObject customer)
        {
            return Items(customer, "tickets").Where(t => (string)t["productType"] == "LONG_TERM");
        }

        static JArray List(JObject customer, string list)
        {
            return customer[list] as JArray ?? (JArray)(customer[list] = new JArray());
        }

        JObject LongTermOffering(JToken division, JToken ticketCode)
        {
            return LongTermOfferings.FirstOrDefault(o => (string)o["companyDivisionCode"] == (string)division && (string)o["ticketCode"] == (string)ticketCode);
        }

        JObject RunningTicket(JObject customer, string plate, string ticketCode)
        {
            return LongTermTickets(customer).FirstOrDefault(t => (string)t["registrationNumber"] == plate && (string)t["ticketCode"] == ticketCode && (long)t["validUntil"] > Now());
        }

        // APP_GET_HISTORICAL_SUMMARY_FOR_USER_REQUEST: the customer's purchases and permits.
        // Every area records its purchases in customer["tickets"] (List(customer, "tickets")), one
        // JObject per ticket in the shape of the app's PaidParking: productType (LONG_TERM marks the
        // long-term tickets), purchaseType (PARKING or CHARGING), registrationNumber, ticketCode, zones
        // and zoneCode (the zone code shown), zoneDescription, companyDivisionCode, merchantDescription,
        // mCodeNumber, paymentId, price (SEK as "0.00" text), validFrom and validUntil (UTC epoch
        // milliseconds), restriction (NONE, IS_PERMIT, REQUIRES_PERMIT...), kWhConsumed for charges.
        // allProductTypes true (the history) gets all of them, false (the long-term tab) the LONG_TERM
        // tickets still valid; both get the permits as registrationNumberPermitInformations.
        Answer HistoricalSummary(JObject m, JObject customer)
        {
            var all = (bool?)m["allProductTypes"] ?? false;
            var tickets = Items(customer, "tickets").Where(t => all || (string)t["productType"] == "LONG_TERM" && (long)t["validUntil"] > Now()).Select(t =>
            {
                var ticket = (JObject)t.DeepClone();
                var offering = LongTermOffering(t["companyDivisionCode"], t["ticketCode"]);
                var maxFuture = (long?)offering?["maxFutureSessionMinutes"] ?? 0;
                if ((string)t["productType"] == "LONG_TERM")
                {
                    ticket["extendable"] = (string)t["restriction"] == "NONE" && (maxFuture == 0 || (long)t["validUntil"] + (long)offering["validityTimeInMinutes"] * 60000 <= Now() + maxFuture * 60000);
                }
                return ticket;
            });
            return Ok("APP_GET_HISTORICAL_SUMMARY_FOR_USER_RESPONSE", new JObject
            {
                ["userId"] = customer["userId"],
                ["companyDivisionGroupCode"] = m["companyDivisionGroupCode"],
                ["purchasedTickets"] = new JArray(tickets),
                ["registrationNumberPermitInformations"] = new JArray(Items(customer, "permits").Select(p => PermitInformation(customer, p)))
            });
        }

        JObject PermitInformation(JObject customer, JObject permit)
        {
            var tickets = LongTermTickets(customer).Where(t => (string)t["permitId"] == (string)permit["permitId"] && (string)t["restriction"] == "REQUIRES_PERMIT" && (long)t["validUntil"] > Now());
            var information = new JObject { ["permitId"] = new JObject { ["uuid"] = permit["permitId"] } };
            foreach (var field in new[] { "registrationNumber", "companyDivisionCode", "companyDescription", "zoneDescription", "orderCode", "status", "subscriptionId" })
            {
                information[field] = permit[field];
            }
            information["validUntil"] = LocalTime(permit["validUntil"]);
            information["nextCharge"] = LocalTime(permit["nextCharge"]);
            return new JObject
            {
                ["registrationNumber"] = permit["registrationNumber"],
                ["zoneCode"] = permit["zoneCode"],
                ["permitInformations"] = new JArray(information),
                ["ticketInformations"] = new JArray(tickets.Select(t => new JObject { ["validUntil"] = LocalTime(t["validUntil"]) }))
            };
        }

        // An application is decided by the rules of the division: a personal number is needed,
        // the applicant's age from it, one live permit per plate; a plate the rules do not
        // approve is AUTO_DENIED (a manual application may follow). A paid permit of the same
        // plate that ends within 30 days is renewed: APPROVED again, to be paid.
        Answer PermitApplication(JObject m, JObject customer)
        {
            var plate = Plate(m["registrationNumber"]);
            var division = (string)m["companyDivisionCode"];
            var first = LongTermOfferings.FirstOrDefault(o => (string)o["companyDivisionCode"] == division && (string)o["restriction"] == "IS_PERMIT");
            if (first == null || plate == "")
            {
                return Error("PERMIT_NOT_OFFERED", m);
            }
            var personalNumber = (string)customer["personalIdentityNumber"];
            if (string.IsNullOrEmpty(personalNumber))
            {
                return Error("PERSONAL_IDENTITY_NUMBER_MISSING", m);
            }
            var rules = first["permitRules"] as JObject ?? new JObject();
            var born = DateTime.ParseExact(personalNumber.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
            if (born.AddYears((int?)rules["minimumAge"] ?? 18) > DateTime.Today)
            {
                return Error("PERMIT_AGE_LIMIT_ERROR", m);
            }
            var permits = List(customer, "permits");
            var own = permits.OfType<JObject>().FirstOrDefault(p => (string)p["registrationNumber"] == plate && (string)p["companyDivisionCode"] == division);
            if (own != null && (string)own["status"] == "PAID" && (long)own["validUntil"] < Now() + 30L * 24 * 3600000)
            {
                own["status"] = "APPROVED";
                return Ok("APP_RESIDENTIAL_PARKING_APPLICATION_RESPONSE", new JObject { ["status"] = own["status"], ["orderCode"] = own["orderCode"] });
            }
            var live = new[] { "APPROVED", "PAID", "PENDING" };
            if (Customers.OfType<JObject>().SelectMany(c => Items(c, "permits")).Any(p => (string)p["registrationNumber"] == plate && live.Contains((string)p["status"])))
            {
                return Error("VALID_PERMIT_ALREADY_EXIST", m);
            }
            if (own != null)
            {
                own.Remove();
            }
            var permit = new JObject
            {
                ["permitId"] = Guid.NewGuid().ToString(),
                ["registrationNumber"] = plate,
                ["companyDivisionCode"] = division,
                ["companyDescription"] = first["companyDivisionDescription"],
                ["status"] = Regex.IsMatch(plate, (string)rules["autoApprovedPlates"] ?? "") ? "APPROVED" : "AUTO_DENIED"
            };
            SetPermitZone(permit, first);
            permits.Add(permit);
            return Ok("APP_RESIDENTIAL_PARKING_APPLICATION_RESPONSE", new JObject { ["status"] = permit["status"], ["orderCode"] = permit["orderCode"] });
        }

        static void SetPermitZone(JObject permit, JObject offering)
        {
            permit["orderCode"] = offering["ticketCode"];
            permit["zoneDescription"] = offering["description"];
            permit["zoneCode"] = offering["zones"][0]["code"];
        }

        // A manual application for an auto-denied permit, with a motivation and a chosen zone, waits
        // for the division's handling: PENDING.
        Answer ManualPermitApplication(JObject m)
        {
            var customer = Customer(m);
            var division = m["companyDivisionCode"];
            var permit = customer == null ? null : Items(customer, "permits").FirstOrDefault(p => (string)p["registrationNumber"] == Plate(m["registrationNumber"]) && (string)p["companyDivisionCode"] == (string)division && (string)p["status"] == "AUTO_DENIED");
            var offering = LongTermOfferings.FirstOrDefault(o => (string)o["companyDivisionCode"] == (string)division && (string)o["restriction"] == "IS_PERMIT" && ((string)m["orderCode"] == null || (string)o["ticketCode"] == (string)m["orderCode"]));
            if (permit == null || offering == null || string.IsNullOrWhiteSpace((string)m["motivationForApproval"]))
            {
                return Error("RESERVE_FAILED", m, "Ansökan kunde inte tas emot.");
            }
            permit["status"] = "PENDING";
            permit["motivationForApproval"] = m["motivationForApproval"];
            SetPermitZone(permit, offering);
            return Ok("APP_RESIDENTIAL_PARKING_MANUAL_APPLICATION_RESPONSE", new JObject { ["status"] = "PENDING", ["orderCode"] = permit["orderCode"] });
        }

        Answer CancelSubscription(JObject m)
        {
            var customer = Customer(m);
            var permit = customer == null ? null : Items(customer, "permits").FirstOrDefault(p => (string)p["permitId"] == (string)m["permitId"] && p["subscriptionId"] != null);
            if (permit == null)
            {
                return Error("RESERVE_FAILED", m, "Det finns ingen återkommande betalning att avsluta.");
            }
            permit.Remove("subscriptionId");
            permit.Remove("nextCharge");
            return Ok("SUBSCRIPTION_CANCEL_RESPONSE", new JObject { ["resultCode"] = "SUCCESS" });
        }

        // APP_TICKET_REQUEST with session NO: a long-term ticket (or more time on the running one of
        // the plate in the zone), the payment of an approved permit (IS_PERMIT), or 30-day parking
        // under a paid permit (REQUIRES_PERMIT), with or without recurring payment. Null when the
        // order names no long-term offering.
        public Answer LongTermTicket(JObject m, JObject customer)
        {
            var offering = LongTermOffering(m["companyDivisionCode"], m["orderCode"]);
            if (offering == null)
            {
                return null;
            }
            var plate = Plate(m["registrationNumber"]);
            var restriction = (string)offering["restriction"];
            var accounts = customer["companyAccounts"] as JArray ?? new JArray();
            var account = accounts.FirstOrDefault(a => (string)a["accountId"] == (string)m["companyAccountId"]);
            if (restriction == "NONE" && accounts.Count > 0 && (string)m["companyAccountId"] == null)
            {
                return CompanyAccounts(accounts);
            }
            if (account == null && !(bool)CustomerDetails(customer)["customerHasValidPaymentMethod"])
            {
                return Error("RESERVE_FAILED_CARD_DENIED", m, "Lägg till ett betalsätt för att köpa biljetten.");
            }
            var now = Now();
            var minutes = Minutes((string)m["parkingTime"]) ?? (long)offering["validityTimeInMinutes"];
            JObject permit = null;
            var from = now;
            if (restriction == "IS_PERMIT")
            {
                permit = Items(customer, "permits").FirstOrDefault(p => (string)p["registrationNumber"] == plate && (string)p["companyDivisionCode"] == (string)offering["companyDivisionCode"] && (string)p["status"] == "APPROVED");
                if (permit == null)
                {
                    return Error("RESERVE_FAILED", m, "Det finns inget godkänt tillstånd att betala för " + plate + ".");
                }
                from = Math.Max(now, (long?)permit["validUntil"] ?? 0);
                permit["status"] = "PAID";
                permit["validUntil"] = from + minutes * 60000;
            }
            else if (restriction == "REQUIRES_PERMIT")
            {
                permit = Items(customer, "permits").FirstOrDefault(p => (string)p["permitId"] == (string)m["residentialParkingPermitId"] && (string)p["status"] == "PAID" && (long)p["validUntil"] > now);
                if (permit == null)
                {
                    return Error("RESERVE_FAILED", m, "Det finns inget giltigt tillstånd för parkeringen.");
                }
                from = LongTermTickets(customer).Where(t => (string)t["permitId"] == (string)permit["permitId"] && (string)t["restriction"] == "REQUIRES_PERMIT").Select(t => (long)t["validUntil"]).Concat(new[] { now }).Max();
                if ((bool?)m["startPaymentSubscription"] ?? false)
                {
                    permit["subscriptionId"] = "SUB-" + permit["permitId"];
                    permit["nextCharge"] = from + minutes * 60000;
                }
            }
            else
            {
                var running = RunningTicket(customer, plate, (string)offering["ticketCode"]);
                var maxSession = (long?)offering["maxSessionMinutes"] ?? 0;
                var maxFuture = (long?)offering["maxFutureSessionMinutes"] ?? 0;
                if (minutes <= 0 || maxSession > 0 && minutes > maxSession)
                {
                    return Error("RESERVE_FAILED", m, "Den valda tiden går inte att köpa i zonen.");
                }
                if (running == null && (long?)offering["maxOccupancy"] > 0 && (long)LongTermOffering(offering)["occupancy"] >= (long)offering["maxOccupancy"])
                {
                    return Error("APP_TICKET_RESPONSE", m, offering["description"] + " är fullt. Försök igen när en plats har blivit ledig.");
                }
                if (running != null)
                {
                    if (maxFuture > 0 && (long)running["validUntil"] + minutes * 60000 > now + maxFuture * 60000)
                    {
                        return Error("APP_TICKET_RESPONSE", m, "Biljetten kan gälla högst " + maxFuture / 1440 + " dygn framåt.");
                    }
                    running["validUntil"] = (long)running["validUntil"] + minutes * 60000;
                    running["price"] = Sek((long)((decimal)running["price"] * 100) + LongTermPriceInCents(offering, minutes));
                    return TicketAnswer(running, offering);
                }
            }
            var ticket = new JObject
            {
                ["productType"] = "LONG_TERM",
                ["purchaseType"] = "PARKING",
                ["registrationNumber"] = plate,
                ["ticketCode"] = offering["ticketCode"],
                ["zones"] = offering["ticketCode"],
                ["zoneCode"] = offering["ticketCode"],
                ["zoneDescription"] = offering["description"],
                ["companyDivisionCode"] = offering["companyDivisionCode"],
                ["merchantDescription"] = offering["companyDivisionDescription"],
                ["restriction"] = restriction,
                ["mCodeNumber"] = random.Next(10000000, 100000000).ToString(),
                ["paymentId"] = 50001 + Customers.Children<JObject>().SelectMany(LongTermTickets).Count(),
                ["price"] = Sek(LongTermPriceInCents(offering, minutes)),
                ["validFrom"] = from,
                ["validUntil"] = from + minutes * 60000,
                ["permitId"] = permit?["permitId"]
            };
            List(customer, "tickets").Add(ticket);
            return TicketAnswer(ticket, offering);
        }

        Answer TicketAnswer(JObject ticket, JObject offering)
        {
            return Ok("APP_TICKET_RESPONSE", new JObject
            {
                // Each answer has a delivery report of its own to wait for.
                ["deliveryReportId"] = ticket["deliveryReportId"] = Guid.NewGuid().ToString("N"),
                ["priceInCents"] = (long)((decimal)ticket["price"] * 100),
                ["validFrom"] = ticket["validFrom"],
                ["validUntil"] = ticket["validUntil"],
                ["ticketCode"] = ticket["ticketCode"],
                ["ticketDescription"] = offering["description"],
                ["mCodeNumber"] = ticket["mCodeNumber"],
                ["paymentId"] = ticket["paymentId"]
            });
        }

        // "90m", "30d" or "2h" as minutes; null for none.
        static long? Minutes(string parkingTime)
        {
            var match = Regex.Match(parkingTime ?? "", "^([0-9]+)([mhd])$");
            if (!match.Success)
            {
                return null;
            }
            return long.Parse(match.Groups[1].Value) * (match.Groups[2].Value == "d" ? 1440 : match.Groups[2].Value == "h" ? 60 : 1);
        }

        // Every begun validity period of the offering costs its price.
        static long LongTermPriceInCents(JObject offering, long minutes)
        {
            var period = (long)offering["validityTimeInMinutes"];
            return (minutes + period - 1) / period * (long)offering["priceInCents"];
        }

        // APP_PRICE_INFO_REQUEST for a long-term zone (merchantCode = division, zoneCode = ticket
        // code) from startDate to endDate; null when it names no long-term offering.
        public Answer LongTermPrice(JObject m)
        {
            var offering = LongTermOffering(m["merchantCode"], m["zoneCode"]);
            if (offering == null)
            {
                return null;
            }
            var minutes = ((long)m["endDate"] - (long)m["startDate"]) / 60000;
            return Ok("APP_PRICE_INFO_RESPONSE", new JObject { ["price"] = LongTermPriceInCents(offering, minutes) / 100.0, ["showServiceFee"] = false, ["serviceFeeAmount"] = 0 });
        }

        Answer ChangeTicketPlate(JObject m, JObject customer)
        {
            var plate = Plate(m["newRegistrationNumber"]);
            var ticket = LongTermTickets(customer).FirstOrDefault(t => (string)t["mCodeNumber"] == (string)m["mCodeNumber"] && (string)t["registrationNumber"] == Plate(m["oldRegistrationNumber"]) && (long)t["validUntil"] > Now());
            string refusal = null;
            if (ticket == null || plate == "")
            {
                refusal = "Biljetten gäller inte längre.";
            }
            else if (RunningTicket(customer, plate, (string)ticket["ticketCode"]) != null)
            {
                refusal = plate + " har redan en giltig biljett i zonen.";
            }
            if (refusal != null)
            {
                return Ok("APP_INFO_RESPONSE", new JObject { ["status"] = "FAILED", ["infoText"] = refusal });
            }
            ticket["registrationNumber"] = plate;
            return Ok("APP_CHANGE_REGISTRATION_NUMBER_ON_TICKET_RESPONSE", new JObject { ["status"] = "OK", ["ticketId"] = ticket["mCodeNumber"] });
        }

        // APP_UPDATE_CUSTOMER_DETAILS_REQUEST: a personal number (YYYYMMDDNNNN, or YYMMDDNNNN,
        // with or without a dash) must be a date and end in its check digit; an e-mail is stored.
        Answer UpdateCustomerDetails(JObject m, JObject customer)
        {
            var personalNumber = Regex.Replace((string)m["personalIdentityNumber"] ?? "", "[^0-9]", "");
            if (personalNumber.Length == 10)
            {
                var year = 2000 + int.Parse(personalNumber.Substring(0, 2));
                personalNumber = (year > DateTime.Today.Year ? year - 100 : year) / 100 + personalNumber;
            }
            if (!string.IsNullOrEmpty((string)m["personalIdentityNumber"]))
            {
                if (!PersonalNumberValid(personalNumber))
                {
                    return Error("INCORRECT_PERSONAL_IDENTITY_NUMBER", m, "Personnumret är inte korrekt.");
                }
                customer["personalIdentityNumber"] = personalNumber;
            }
            if (!string.IsNullOrEmpty((string)m["emailAddress"]))
            {
                customer["emailAddress"] = m["emailAddress"];
            }
            return Ok("APP_UPDATE_CUSTOMER_DETAILS_RESPONSE", CustomerDetails(customer));
        }

        // A date of birth, and the check digit over the last ten digits.
        static bool PersonalNumberValid(string digits)
        {
            DateTime born;
            return digits.Length == 12 && DateTime.TryParseExact(digits.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out born) && Luhn(digits.Substring(2));
        }
    }
}
