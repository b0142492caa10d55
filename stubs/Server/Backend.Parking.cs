// Replacement backend: short-term parking. The zone offerings of every product type, the zone
// polygons as GeoJSON, price estimates from the zones' tariffs, parking tickets (session START and
// STOP, a free stop within a zone's first minutes), their delivery reports, changes of the stop
// time, the customer's running parkings and the state of one plate's parking. The sessions are kept
// in Seed["parkingSessions"]; each parking is also one of its customer's "tickets" (the history).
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
        List<JObject> parkingZones;
        JArray parkingSessions;

        partial void RegisterParkingHandlers()
        {
            parkingZones = ParkingZones().ToList();
            parkingSessions = List(Seed, "parkingSessions");
            offerings["REGULAR"] = m => parkingZones.Where(z => string.IsNullOrEmpty((string)m["zoneCode"]) || (string)z["ticketCode"] == (string)m["zoneCode"]).Select(Offering);
            handlers["APP_TICKET_OFFERINGS_REQUEST"] = m =>
            {
                Func<JObject, IEnumerable<JObject>> list;
                var found = offerings.TryGetValue((string)m["productType"] ?? "", out list) ? list(m) : Enumerable.Empty<JObject>();
                return Ok("APP_TICKET_OFFERINGS_RESPONSE", new JObject { ["appOfferings"] = new JArray(found) });
            };
            handlers["APP_PRICE_INFO_REQUEST"] = PriceInfo;
            handlers["APP_TICKET_REQUEST"] = ForCustomer(Ticket);
            handlers["UPDATE_STOP_TIME_REQUEST"] = ForCustomer(UpdateStopTime);
            handlers["APP_DELIVERY_REPORT"] = m =>
            {
                var session = DeliveredParking(m);
                return session == null ? Error("UNKNOWN_DELIVERY_REPORT", m) : Ok("APP_DELIVERY_REPORT_RESPONSE", new { success = true });
            };
            handlers["APP_ONGOING_SESSIONS_REQUEST"] = m => Ok("APP_ONGOING_SESSIONS_RESPONSE", new JObject
            {
                ["ongoingSessions"] = new JArray(Running(Customer(m), null).Select(s => new JObject
                {
                    ["registrationNumber"] = s["registrationNumber"],
                    ["startDate"] = s["validFrom"],
                    ["endDate"] = s["validUntil"],
                    ["price"] = (long)s["priceInCents"] / 100m,
                    ["allowMultipleSessions"] = (bool?)Zone(s)["allowMultipleSessions"] ?? true,
                    ["zoneCode"] = s["ticketCode"],
                    ["zoneName"] = Zone(s)["description"],
                    ["zoneInfo"] = PriceText(Zone(s)),
                    ["merchantCode"] = s["companyDivisionCode"]
                }))
            });
            handlers["APP_ONGOING_SESSION_INFO_REQUEST"] = ForCustomer((m, c) => Ok("APP_ONGOING_SESSION_INFO_RESPONSE", ParkingSessionInfo(m, c)));
            pages["/zones.geojson"] = context => Write(context.Response, 200, new JObject
            {
                ["type"] = "FeatureCollection",
                ["features"] = new JArray(parkingZones.Select(z => new JObject
                {
                    ["type"] = "Feature",
                    ["geometry"] = new JObject { ["type"] = "Polygon", ["coordinates"] = z["polygon"].DeepClone() },
                    ["properties"] = new JObject { ["ticketCode"] = z["ticketCode"], ["stroke"] = "#FF1565C0", ["fill"] = "#441565C0" }
                }))
            }.ToString(Newtonsoft.Json.Formatting.None), "application/geo+json");
        }

        // The parking or long-term ticket whose delivery report this is, marked as received (or not)
        // by the phone.
        JObject DeliveredParking(JObject m)
        {
            var session = parkingSessions.Children<JObject>().Concat(Customers.Children<JObject>().SelectMany(LongTermTickets)).FirstOrDefault(s => (string)s["deliveryReportId"] == (string)m["deliveryReportId"]);
            if (session != null)
            {
                session["delivered"] = (bool)m["ticketReceived"];
            }
            return session;
        }

        // The parking of the plate (or of the customer's only one): ONGOING_SESSION with the ticket,
        // MORE_THAN_ONE_ONGOING_SESSION, or NO_ONGOING_SESSION with the plate's last ended ticket.
        JObject ParkingSessionInfo(JObject m, JObject customer)
        {
            var plate = Plate(m["registrationNumber"]);
            var running = Running(customer, plate).ToList();
            if (running.Count > 1)
            {
                return new JObject { ["status"] = "MORE_THAN_ONE_ONGOING_SESSION" };
            }
            var session = running.FirstOrDefault() ?? parkingSessions.Children<JObject>()
                .Where(s => (string)s["userId"] == (string)customer["userId"] && (bool)s["delivered"] && s["cancelled"] == null
                    && (string.IsNullOrEmpty(plate) || (string)s["registrationNumber"] == plate) && (long)s["validUntil"] <= Now())
                .OrderByDescending(s => (long)s["validUntil"]).FirstOrDefault();
            var info = session == null ? new JObject() : TicketAnswer(session);
            info["status"] = running.Count == 1 ? "ONGOING_SESSION" : "NO_ONGOING_SESSION";
            info["registrationNumber"] = session?["registrationNumber"];
            info["startDate"] = session?["validFrom"];
            return info;
        }

        // The seed's zones; a "series" entry stands for that many zones on a ring around "around",
        // from "fromKm" to "toKm" out, each a square of "sideKm", coded from its ticketCode on and
        // named with the numbers from 1.
        IEnumerable<JObject> ParkingZones()
        {
            foreach (JObject zone in Seed["parkingZones"])
            {
                if (zone["series"] == null)
                {
                    yield return zone;
                    continue;
                }
                int count = (int)zone["series"], first = (int)zone["ticketCode"];
                double lat0 = (double)zone["around"][0], lon0 = (double)zone["around"][1], from = (double)zone["fromKm"], to = (double)zone["toKm"], side = (double)zone["sideKm"];
                for (var i = 0; i < count; i++)
                {
                    double angle = 2 * Math.PI * i / count, km = from + (to - from) * i / (count - 1);
                    double lat = Math.Round(lat0 + km / 111.2 * Math.Cos(angle), 4), lon = Math.Round(lon0 + km / (111.2 * Math.Cos(lat0 * Math.PI / 180)) * Math.Sin(angle), 4);
                    double dLat = side / 2 / 111.2, dLon = side / 2 / (111.2 * Math.Cos(lat0 * Math.PI / 180));
                    var made = (JObject)zone.DeepClone();
                    foreach (var key in new[] { "series", "around", "fromKm", "toKm", "sideKm" })
                    {
                        made.Remove(key);
                    }
                    made["ticketCode"] = (first + i).ToString();
                    made["description"] = string.Format((string)zone["description"], i + 1);
                    made["latitude"] = lat;
                    made["longitude"] = lon;
                    made["polygon"] = new JArray { new JArray(new[] { (-1, -1), (1, -1), (1, 1), (-1, 1), (-1, -1) }.Select(c => new JArray(Math.Round(lon + c.Item1 * dLon, 5), Math.Round(lat + c.Item2 * dLat, 5)))) };
                    yield return made;
                }
            }
        }

        static string Text(double number)
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }

        // A price as the history rows give it: kronor as "0.00" text.
        static string Sek(long cents)
        {
            return (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        JObject Offering(JObject z)
        {
            return new JObject
            {
                ["ticketCode"] = z["ticketCode"],
                ["description"] = z["description"],
                ["companyDivisionCode"] = z["companyDivisionCode"],
                ["companyDivisionDescription"] = z["companyDivisionDescription"],
                ["productType"] = "REGULAR",
                ["restriction"] = "NONE",
                ["priceDescription"] = PriceText(z),
                ["tariff"] = new JObject { ["code"] = z["tariff"]["code"], ["description"] = PriceText(z) },
                ["maxReserveMinutes"] = z["maxReserveMinutes"],
                ["maxSessionMinutes"] = z["maxReserveMinutes"],
                ["autoStopSliderMinutes"] = z["autoStopSliderMinutes"],
                ["zones"] = new JArray(new JObject
                {
                    ["code"] = z["ticketCode"],
                    ["description"] = z["description"],
                    ["latitude"] = Text((double)z["latitude"]),
                    ["longitude"] = Text((double)z["longitude"])
                })
            };
        }

        static string Duration(long minutes)
        {
            return minutes % 1440 == 0 ? minutes / 1440 + " dygn" : minutes % 60 == 0 ? minutes / 60 + " tim" : minutes + " min";
        }

        // The tariff as the app shows it: "40 kr/tim, högst 350 kr/dygn. Serviceavgift 3 kr. Längsta tid 3 dygn."
        static string PriceText(JObject z)
        {
            var t = z["tariff"];
            return t["perHour"] + " kr/tim" + (t["dayMax"] == null ? "" : ", högst " + t["dayMax"] + " kr/dygn") + "."
                + (t["freeStopMinutes"] == null ? "" : " Avgiftsfritt om parkeringen avslutas inom " + t["freeStopMinutes"] + " min.")
                + (t["serviceFee"] == null ? "" : " Serviceavgift " + t["serviceFee"] + " kr.")
                + " Längsta tid " + Duration((long)z["maxReserveMinutes"]) + ".";
        }

        // What parking the minutes costs in the zone, in SEK with the service fee: the hourly rate,
        // at most the day maximum for each day begun; nothing when stopped within the free minutes.
        static decimal Price(JObject z, long minutes)
        {
            var t = z["tariff"];
            if (minutes <= ((long?)t["freeStopMinutes"] ?? -1))
            {
                return 0;
            }
            Func<long, decimal> part = m => Math.Min((decimal)t["perHour"] * m / 60, (decimal?)t["dayMax"] ?? decimal.MaxValue);
            return Math.Round(minutes / 1440 * part(1440) + part(minutes % 1440) + ((decimal?)t["serviceFee"] ?? 0), 2);
        }

        JObject Zone(string ticketCode, string division)
        {
            return parkingZones.FirstOrDefault(z => (string)z["ticketCode"] == ticketCode && (division == null || (string)z["companyDivisionCode"] == division));
        }

        JObject Zone(JObject session)
        {
            return Zone((string)session["ticketCode"], (string)session["companyDivisionCode"]);
        }

        static string Plate(JToken text)
        {
            return Regex.Replace(((string)text ?? "").ToUpperInvariant(), "[^A-ZÅÄÖÜ0-9]", "");
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        // The customer's running parkings (delivered, not stopped, not run out), of one plate or all.
        IEnumerable<JObject> Running(JObject customer, string plate)
        {
            return parkingSessions.Children<JObject>().Where(s => customer != null && (string)s["userId"] == (string)customer["userId"] && IsRunning(s)
                && (string.IsNullOrEmpty(plate) || (string)s["registrationNumber"] == plate));
        }

        static bool IsRunning(JObject s)
        {
            return (bool)s["delivered"] && s["stoppedAt"] == null && (long)s["validUntil"] > Now();
        }

        // The zone's rules for a parking of the minutes: null when it may be bought, else the refusal.
        Answer Refusal(JObject z, long minutes, string infoType)
        {
            if (z["purchaseDisallowed"] != null)
            {
                return Ok(infoType ?? "PURCHASE_DISALLOWED", new { messageType = "PURCHASE_DISALLOWED", infoText = (string)z["purchaseDisallowed"] });
            }
            if (minutes > (long)z["maxReserveMinutes"])
            {
                return Ok(infoType ?? "MAX_PARKING_TIME_REACHED", new { messageType = "MAX_PARKING_TIME_REACHED", infoText = "Längsta parkeringstid i zon " + z["ticketCode"] + " är " + Duration((long)z["maxReserveMinutes"]) + "." });
            }
            return null;
        }

        Answer PriceInfo(JObject m)
        {
            var z = Zone((string)m["zoneCode"], (string)m["merchantCode"]);
            if (z == null)
            {
                return Error("UNKNOWN_ZONE", m, "Zonen finns inte.");
            }
            var minutes = ((long)m["endDate"] - (long)m["startDate"]) / 60000;
            var fee = (decimal?)z["tariff"]["serviceFee"] ?? 0;
            return Refusal(z, minutes, null) ?? Ok("APP_PRICE_INFO_RESPONSE", new { price = Price(z, minutes), showServiceFee = fee > 0, serviceFeeAmount = fee });
        }

        static Answer Info(string type, string text)
        {
            return Ok("APP_INFO_RESPONSE", new { messageType = type, infoText = text });
        }

        Answer Ticket(JObject m, JObject customer)
        {
            var plate = Plate(m["registrationNumber"]);
            if ((string)m["session"] == "STOP")
            {
                return StopTicket(m, customer, plate);
            }
            if ((string)m["session"] != "START")
            {
                return Error("UNSUPPORTED_SESSION", m);
            }
            var z = Zone((string)m["orderCode"], (string)m["companyDivisionCode"]);
            if (z == null || plate.Length < 2)
            {
                return Info("RESERVE_FAILED", z == null ? "Zonen finns inte." : "Registreringsnumret saknas.");
            }
            var minutes = (long)m["reserveMinutes"];
            var refusal = Refusal(z, minutes, "APP_INFO_RESPONSE");
            if (refusal != null)
            {
                return refusal;
            }
            if (parkingSessions.Children<JObject>().Any(s => (string)s["registrationNumber"] == plate && IsRunning(s)))
            {
                return Info("SESSION_ALREADY_EXISTS", "Det finns redan en pågående parkering för " + plate + ".");
            }
            var accounts = ((JArray)customer["companyAccounts"])?.OfType<JObject>().ToList();
            var accountId = (string)m["companyAccountId"];
            if (accounts != null && accountId == null)
            {
                return CompanyAccounts(accounts);
            }
            var account = accounts?.FirstOrDefault(a => (string)a["accountId"] == accountId);
            if (accountId != null && accountId != "PERSONAL" && account == null)
            {
                return Info("RESERVE_FAILED", "Företagskontot finns inte.");
            }
            if ((string)account?["noteRequirement"] == "REQUIRED" && string.IsNullOrWhiteSpace((string)m["note"]))
            {
                return Info("RESERVE_FAILED", "Kontot kräver en anteckning.");
            }
            if (account == null && !(bool)CustomerDetails(customer)["customerHasValidPaymentMethod"])
            {
                return Ok("RESERVE_FAILED_CARD_DENIED", new { messageType = "RESERVE_FAILED_CARD_DENIED", infoText = "Du har inget giltigt betalsätt." });
            }
            var from = Now();
            var session = new JObject
            {
                ["mCodeNumber"] = (4711000 + parkingSessions.Count + 1).ToString(),
                ["paymentId"] = 90000 + parkingSessions.Count + 1,
                ["userId"] = customer["userId"],
                ["registrationNumber"] = plate,
                ["ticketCode"] = z["ticketCode"],
                ["companyDivisionCode"] = z["companyDivisionCode"],
                ["companyAccountId"] = account?["accountId"],
                ["note"] = m["note"],
                ["latitude"] = m["latitude"],
                ["longitude"] = m["longitude"],
                ["validFrom"] = from,
                ["validUntil"] = from + minutes * 60000,
                ["delivered"] = false
            };
            Charge(session, z, minutes);
            parkingSessions.Add(session);
            Record(session);
            Log("ticket " + session["mCodeNumber"] + " for " + plate + " in " + z["ticketCode"] + ", sent from " + Text((double)m["latitude"]) + "," + Text((double)m["longitude"]));
            return Ok("APP_TICKET_RESPONSE", TicketAnswer(session));
        }

        // Ends the plate's running parking now: the price of the minutes begun, and a new delivery
        // report; within the zone's free minutes the parking is cancelled and costs nothing.
        Answer StopTicket(JObject m, JObject customer, string plate)
        {
            var session = Running(customer, plate).FirstOrDefault();
            if (session == null)
            {
                return Info("NO_ONGOING_SESSION", "Det finns ingen pågående parkering för " + plate + ".");
            }
            var now = Now();
            var z = Zone(session);
            var minutes = (long)Math.Ceiling((now - (long)session["validFrom"]) / 60000.0);
            session["stoppedAt"] = now;
            session["validUntil"] = now;
            Charge(session, z, minutes);
            var free = (long?)z["tariff"]["freeStopMinutes"];
            if (minutes <= (free ?? -1))
            {
                session["cancelled"] = true;
                Record(session);
                return Ok("APP_SESSION_CANCELLED_RESPONSE", new { infoText = "Parkeringen avslutades inom " + free + " min och är avgiftsfri." });
            }
            Record(session);
            return Ok("APP_TICKET_RESPONSE", TicketAnswer(session));
        }

        // Moves the end of the customer's running ticket (orderId, else the plate's parking) to
        // reserveMinutes after its start, at the price of that time; a refused change keeps the
        // ticket and answers without validUntil.
        Answer UpdateStopTime(JObject m, JObject customer)
        {
            var session = Running(customer, null).FirstOrDefault(s => (string)s["mCodeNumber"] == (string)m["orderId"])
                ?? Running(customer, Plate(m["registrationNumber"])).FirstOrDefault();
            var minutes = (long?)m["reserveMinutes"] ?? 0;
            var z = session == null ? null : Zone(session);
            var until = session == null ? 0 : (long)session["validFrom"] + minutes * 60000;
            if (session == null || (bool?)z["allowUpdateStopTime"] == false || until <= Now() || Refusal(z, minutes, null) != null)
            {
                return Ok("UPDATE_STOP_TIME_RESPONSE", new { status = "FAILED" });
            }
            session["validUntil"] = until;
            Charge(session, z, minutes);
            Record(session);
            var answer = TicketAnswer(session);
            answer["status"] = "OK";
            return Ok("UPDATE_STOP_TIME_RESPONSE", answer);
        }

        // Sets the session's price for the minutes, its VAT (25 % included) and service fee in
        // cents, and a new delivery report to wait for.
        void Charge(JObject session, JObject z, long minutes)
        {
            var cents = (long)(Price(z, minutes) * 100);
            var fee = cents == 0 ? 0 : (long)(((decimal?)z["tariff"]["serviceFee"] ?? 0) * 100);
            session["priceInCents"] = cents;
            session["taxInCents"] = (long)Math.Round(cents * 0.2m);
            session["serviceFeeInCents"] = fee;
            session["deliveryReportId"] = Guid.NewGuid().ToString("N");
        }

        // The parking as one of its customer's tickets, which the history lists once it has ended;
        // a cancelled parking is taken out.
        void Record(JObject s)
        {
            var customer = Customers.Children<JObject>().First(c => (string)c["userId"] == (string)s["userId"]);
            var tickets = (JArray)customer["tickets"] ?? (JArray)(customer["tickets"] = new JArray());
            tickets.Children<JObject>().FirstOrDefault(t => (string)t["mCodeNumber"] == (string)s["mCodeNumber"])?.Remove();
            if (s["cancelled"] == null)
            {
                tickets.Add(new JObject
                {
                    ["purchaseType"] = "PARKING",
                    ["registrationNumber"] = s["registrationNumber"],
                    ["zoneCode"] = s["ticketCode"],
                    ["zoneDescription"] = Zone(s)["description"],
                    ["mCodeNumber"] = s["mCodeNumber"],
                    ["paymentId"] = s["paymentId"],
                    ["price"] = Sek((long)s["priceInCents"]),
                    ["validFrom"] = s["validFrom"],
                    ["validUntil"] = s["validUntil"]
                });
            }
        }

        JObject TicketAnswer(JObject s)
        {
            var z = Zone(s);
            return new JObject
            {
                ["deliveryReportId"] = s["deliveryReportId"],
                ["mCodeNumber"] = s["mCodeNumber"],
                ["paymentId"] = s["paymentId"],
                ["validFrom"] = s["validFrom"],
                ["validUntil"] = s["validUntil"],
                ["priceInCents"] = s["priceInCents"],
                ["taxInCents"] = s["taxInCents"],
                ["showServiceFee"] = (long)s["serviceFeeInCents"] > 0,
                ["serviceFeeAmount"] = s["serviceFeeInCents"],
                ["serviceFeeVatAmount"] = (long)Math.Round((long)s["serviceFeeInCents"] * 0.2m),
                ["ticketCode"] = z["ticketCode"],
                ["ticketDescription"] = z["description"],
                ["allowUpdateStopTime"] = (bool?)z["allowUpdateStopTime"] ?? true,
                ["appOffering"] = Offering(z)
            };
        }
    }
}
