// Replacement backend: the charging messages. The charging sites with their outlets, providers and
// tariffs come from the seed ("chargingSites"); each charge is kept in its customer's "charges".
// A start is pending for the provider's startSeconds, then ongoing; a stop is pending for its
// stopSeconds, then finished with the energy and price from the time charged and the site's tariff,
// and the finished charge is written to the customer's "tickets" for the history.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DorneNor.Server
{
    public partial class Backend
    {
        static readonly CultureInfo swedish = new CultureInfo("sv-SE");

        partial void RegisterChargingHandlers()
        {
            offerings["CHARGING"] = m => Sites.Select(ChargingOffering);
            handlers["APP_GET_CHARGER_STATUS_REQUEST"] = GetChargerStatus;
            handlers["APP_SEARCH_OUTLET_REQUEST"] = SearchOutlet;
            handlers["APP_GET_OUTLET_STATUS_REQUEST"] = GetOutletStatus;
            handlers["APP_CHARGE_SESSION_REQUEST"] = ForCustomer((m, c) => (string)m["session"] == "STOP" ? StopCharge(m, c) : StartCharge(m, c));
            handlers["CHECK_CHARGE_SESSION_STATUS_REQUEST"] = CheckChargeSession;

            // The parking area's ongoing-session info and delivery report, registered before these,
            // are joined by the charging parts.
            var parkingInfo = handlers["APP_ONGOING_SESSION_INFO_REQUEST"];
            handlers["APP_ONGOING_SESSION_INFO_REQUEST"] = m =>
            {
                var answer = parkingInfo(m);
                if ((bool?)m["includeChargingSessions"] == true && answer.MessageType == "APP_ONGOING_SESSION_INFO_RESPONSE")
                {
                    var info = JObject.FromObject(answer.Message);
                    info["ongoingSessionInfo"] = ChargingSessionInfo(Customer(m));
                    answer.Message = info;
                }
                return answer;
            };
            var parkingReport = handlers["APP_DELIVERY_REPORT"];
            handlers["APP_DELIVERY_REPORT"] = m => ChargingDeliveryReport(m) ? Ok("APP_DELIVERY_REPORT_RESPONSE", new { success = true }) : parkingReport(m);
        }

        IEnumerable<JObject> Sites { get { return Seed["chargingSites"].Children<JObject>(); } }

        static IEnumerable<JObject> Outlets(JObject site)
        {
            return site["outlets"].Children<JObject>();
        }

        JObject ChargingOffering(JObject site)
        {
            return new JObject
            {
                ["ticketCode"] = site["ticketCode"],
                ["description"] = site["description"],
                ["productType"] = "CHARGING",
                ["priceInCents"] = site["tariff"]["perKWhInCents"] ?? site["tariff"]["perHourInCents"],
                ["priceDescription"] = SitePriceText(site) + ", upp till " + site["powerKW"] + " kW.",
                ["companyDivisionCode"] = site["companyDivisionCode"],
                ["companyDivisionDescription"] = site["companyDivisionDescription"],
                ["zones"] = new JArray(new JObject
                {
                    ["code"] = site["ticketCode"],
                    ["description"] = site["description"],
                    ["latitude"] = site["latitude"],
                    ["longitude"] = site["longitude"],
                    ["externalSiteId"] = site["siteId"]
                })
            };
        }

        static string SitePriceText(JObject site)
        {
            var perKWh = (int?)site["tariff"]["perKWhInCents"];
            return perKWh != null
                ? (perKWh.Value / 100m).ToString("0.00", swedish) + " kr/kWh"
                : ((int)site["tariff"]["perHourInCents"] / 100m).ToString("0.00", swedish) + " kr/tim";
        }

        // An outlet as the app reads it (AppChargerDetails); an outlet with a charge going on is occupied.
        JObject ChargerDetails(JObject site, JObject outlet)
        {
            var provider = site["provider"];
            var status = ActiveCharge(site, outlet) != null ? "OCCUPIED" : (string)outlet["status"];
            return new JObject
            {
                ["siteId"] = site["siteId"],
                ["zone"] = site["description"],
                ["chargerId"] = outlet["chargerId"],
                ["chargerNumber"] = outlet["chargerNumber"],
                ["publicOutletId"] = outlet["publicOutletId"],
                ["stationName"] = outlet["stationName"],
                ["type"] = outlet["type"],
                ["status"] = status,
                ["plugged"] = status == "OCCUPIED" || status == "PREPARING",
                ["priceDescription"] = SitePriceText(site) + ", upp till " + site["powerKW"] + " kW.",
                ["shortPriceDescription"] = SitePriceText(site),
                ["provider"] = new JObject
                {
                    ["name"] = provider["name"],
                    ["description"] = site["companyDivisionDescription"],
                    ["phone"] = provider["phone"],
                    ["email"] = provider["email"]
                },
                ["relatedParkingZone"] = RelatedParkingZone(site)
            };
        }

        // The parking zone next to the site, with the texts of the zone of that code in "parkingZones".
        JObject RelatedParkingZone(JObject site)
        {
            var code = (string)site["relatedParkingZone"];
            if (code == null)
            {
                return null;
            }
            var zone = Seed["parkingZones"]?.Children<JObject>().FirstOrDefault(z => (string)z["ticketCode"] == code);
            return new JObject
            {
                ["ticketCode"] = code,
                ["description"] = zone?["description"],
                ["merchantCode"] = zone?["companyDivisionCode"],
                ["merchantDescription"] = zone?["companyDivisionDescription"],
                ["autoStopSliderMinutes"] = zone?["autoStopSliderMinutes"]
            };
        }

        Answer GetChargerStatus(JObject m)
        {
            var site = Sites.FirstOrDefault(s => (string)s["siteId"] == (string)m["siteId"]);
            if (site == null)
            {
                return Error("NO_CHARGER_DETAILS_FOUND", m, "Laddplatsen finns inte.");
            }
            return Ok("APP_GET_CHARGER_STATUS_RESPONSE", new JObject { ["chargerDetails"] = new JArray(Outlets(site).Select(o => ChargerDetails(site, o))) });
        }

        // The outlets of the charger with that id, or those whose public number contains the text.
        Answer SearchOutlet(JObject m)
        {
            var text = ((string)m["outletId"] ?? "").Trim();
            var found = Sites.SelectMany(s => Outlets(s).Where(o => text != "" && (string.Equals((string)o["chargerId"], text, StringComparison.OrdinalIgnoreCase)
                || ((string)o["publicOutletId"]).Contains(text, StringComparison.OrdinalIgnoreCase))).Select(o => ChargerDetails(s, o)));
            return Ok("APP_SEARCH_OUTLET_RESPONSE", new JObject { ["chargerDetails"] = new JArray(found) });
        }

        // One outlet by the provider's own id for it (or ours), as a provider's QR code names it.
        Answer GetOutletStatus(JObject m)
        {
            var id = (string)m["outletId"];
            var found = Sites.Where(s => (string)s["provider"]["code"] == (string)m["providerCode"])
                .SelectMany(s => Outlets(s).Where(o => (string)o["providerOutletId"] == id || (string)o["chargerId"] == id).Select(o => ChargerDetails(s, o)))
                .FirstOrDefault();
            if (found == null)
            {
                return Error("NO_CHARGER_DETAILS_FOUND", m, "Uttaget finns inte.");
            }
            return Ok("APP_GET_OUTLET_STATUS_RESPONSE", new JObject { ["chargerDetails"] = found });
        }

        static JArray Charges(JObject customer)
        {
            if (customer["charges"] == null)
            {
                customer["charges"] = new JArray();
            }
            return (JArray)customer["charges"];
        }

        IEnumerable<JObject> AllCharges { get { return Customers.OfType<JObject>().Where(c => c["charges"] != null).SelectMany(c => Charges(c).Children<JObject>()); } }

        JObject ActiveCharge(JObject site, JObject outlet)
        {
            return AllCharges.FirstOrDefault(c => (string)c["siteId"] == (string)site["siteId"] && (string)c["chargerId"] == (string)outlet["chargerId"]
                && (string)c["chargerNumber"] == (string)outlet["chargerNumber"] && ChargeStatus(c) != "FINISHED");
        }

        Answer StartCharge(JObject m, JObject customer)
        {
            var site = Sites.FirstOrDefault(s => (string)s["ticketCode"] == (string)m["orderCode"]);
            var outlet = site == null ? null : Outlets(site).FirstOrDefault(o => (string)o["chargerId"] == (string)m["appChargerDetails"]?["chargerId"]
                && (string)o["chargerNumber"] == (string)m["appChargerDetails"]["chargerNumber"]);
            if (outlet == null)
            {
                return Info("RESERVE_FAILED", "Uttaget finns inte.");
            }
            if (Charges(customer).Children<JObject>().Any(c => ChargeStatus(c) != "FINISHED"))
            {
                return Info("SESSION_ALREADY_EXISTS", "Du har redan en pågående laddning.");
            }
            var accounts = customer["companyAccounts"] as JArray;
            var accountId = (string)m["companyAccountId"];
            if (accounts != null && accounts.Count > 0 && accountId == null)
            {
                return CompanyAccounts(accounts);
            }
            var byCompany = accounts != null && accounts.Any(a => (string)a["accountId"] == accountId);
            if (!byCompany && !(bool)CustomerDetails(customer)["customerHasValidPaymentMethod"])
            {
                return Info("RESERVE_FAILED_CARD_DENIED", "Du har inget giltigt betalsätt.");
            }
            var status = (string)ChargerDetails(site, outlet)["status"];
            if (status != "AVAILABLE" && status != "PREPARING")
            {
                return Info("RESERVE_FAILED", "Uttaget är inte ledigt.");
            }
            var n = AllCharges.Count() + 1;
            var now = Now();
            var charge = new JObject
            {
                ["chargeSessionId"] = "CS" + n,
                ["deliveryReportId"] = "CDR" + n,
                ["siteId"] = site["siteId"],
                ["chargerId"] = outlet["chargerId"],
                ["chargerNumber"] = outlet["chargerNumber"],
                ["publicOutletId"] = outlet["publicOutletId"],
                ["companyAccountId"] = byCompany ? accountId : null,
                ["requested"] = now,
                ["started"] = now + 1000 * (long)site["provider"]["startSeconds"]
            };
            Charges(customer).Add(charge);
            if ((long)site["provider"]["startSeconds"] > 0)
            {
                return Ok("PENDING_CHARGE_START", new { chargeSessionId = charge["chargeSessionId"], infoText = "Laddaren startar." });
            }
            var ticket = ChargeTicket(charge);
            ticket["deliveryReportId"] = charge["deliveryReportId"];
            return Ok("APP_CHARGE_START_RESPONSE", ticket);
        }

        Answer StopCharge(JObject m, JObject customer)
        {
            var charge = Charges(customer).Children<JObject>().FirstOrDefault(c => (string)c["chargeSessionId"] == (string)m["chargeSessionId"]);
            if (charge == null || ChargeStatus(charge) == "FINISHED")
            {
                return Error("NO_ONGOING_SESSION", m, "Det finns ingen pågående laddning.");
            }
            if (charge["stopRequested"] == null)
            {
                var site = ChargeSite(charge);
                charge["stopRequested"] = Now();
                charge["finished"] = Now() + 1000 * (long)site["provider"]["stopSeconds"];
            }
            if (ChargeStatus(charge) == "PENDING_STOP")
            {
                return Ok("PENDING_CHARGE_STOP", new { messageType = "PENDING_CHARGE_STOP", infoText = "Laddningen avslutas." });
            }
            var ticket = ChargeTicket(charge);
            // Last, flat, as the app cuts it out of the text.
            ticket["appChargeSessionDetails"] = new JObject { ["chargeSessionId"] = charge["chargeSessionId"], ["chargerId"] = charge["chargerId"], ["chargerNumber"] = charge["chargerNumber"], ["kWhConsumed"] = (string)charge["kWhConsumed"] };
            return Ok("APP_TICKET_RESPONSE", ticket);
        }

        Answer CheckChargeSession(JObject m)
        {
            var customer = Customer(m);
            var charge = customer == null ? null : Charges(customer).Children<JObject>().FirstOrDefault(c => (string)c["chargeSessionId"] == (string)m["chargeSessionId"]);
            if (charge == null)
            {
                // The app shows this message's text as it is.
                return new Answer { Ok = true, MessageType = "APP_ERROR_RESPONSE", Message = "Laddningen finns inte." };
            }
            return Ok("CHECK_CHARGE_SESSION_STATUS_RESPONSE", new { status = ChargeStatus(charge), chargeSessionId = charge["chargeSessionId"] });
        }

        bool ChargingDeliveryReport(JObject m)
        {
            var charge = AllCharges.FirstOrDefault(c => (string)c["deliveryReportId"] == (string)m["deliveryReportId"]);
            if (charge != null)
            {
                charge["delivered"] = (bool?)m["ticketReceived"] ?? false;
            }
            return charge != null;
        }

        // The customer's charges for APP_ONGOING_SESSION_INFO_REQUEST (OngoingSessionInfo): those not
        // finished, or else the last finished one, whose receipt the app shows after a pending stop.
        JArray ChargingSessionInfo(JObject customer)
        {
            var charges = Charges(customer).Children<JObject>().ToList();
            var shown = charges.Where(c => ChargeStatus(c) != "FINISHED").ToList();
            if (shown.Count == 0 && charges.Count > 0)
            {
                shown.Add(charges.Last());
            }
            return new JArray(shown.Select(c =>
            {
                var info = ChargeTicket(c);
                info["startDate"] = ChargeStatus(c) == "PENDING_START" ? c["requested"] : c["started"];
                info["sessionStatus"] = ChargeStatus(c);
                info["sessionType"] = "CHARGING_SESSION";
                info["appOffering"] = ChargingOffering(ChargeSite(c));
                return info;
            }));
        }

        JObject ChargeSite(JObject charge)
        {
            return Sites.First(s => (string)s["siteId"] == (string)charge["siteId"]);
        }

        // The charge's ticket: zone, times and session; after the stop also energy, price and ticket id.
        JObject ChargeTicket(JObject charge)
        {
            var site = ChargeSite(charge);
            var status = ChargeStatus(charge);
            return new JObject
            {
                ["chargeSessionId"] = charge["chargeSessionId"],
                ["ticketCode"] = site["ticketCode"],
                ["ticketDescription"] = site["description"] + ", uttag " + charge["publicOutletId"],
                ["status"] = status,
                ["validFrom"] = status == "FINISHED" ? charge["validFrom"] : charge["started"],
                ["validUntil"] = charge["validUntil"],
                ["kWhConsumed"] = (string)charge["kWhConsumed"] ?? Energy(charge, site, Now()).ToString("0.00", CultureInfo.InvariantCulture),
                ["mCodeNumber"] = charge["mCodeNumber"],
                ["priceInCents"] = charge["priceInCents"],
                ["taxInCents"] = charge["taxInCents"]
            };
        }

        // kWh charged from the start until the given time, at the site's power.
        static double Energy(JObject charge, JObject site, long until)
        {
            var seconds = Math.Max(0, until - (long)charge["started"]) / 1000.0;
            return Math.Round((double)site["powerKW"] * seconds / 3600, 2);
        }

        // The status now; a charge whose stop has gone through is settled once: energy, price, ticket.
        string ChargeStatus(JObject charge)
        {
            var now = Now();
            if (charge["finished"] == null)
            {
                return now < (long)charge["started"] ? "PENDING_START" : "ONGOING";
            }
            if (now < (long)charge["finished"])
            {
                return "PENDING_STOP";
            }
            if (charge["mCodeNumber"] == null)
            {
                var site = ChargeSite(charge);
                var stop = (long)charge["stopRequested"];
                var kWh = Energy(charge, site, stop);
                var hours = Math.Max(0, stop - (long)charge["started"]) / 3600000.0;
                var tariff = site["tariff"];
                var cents = (long)Math.Round(tariff["perKWhInCents"] != null ? kWh * (int)tariff["perKWhInCents"] : hours * (int)tariff["perHourInCents"]);
                charge["validFrom"] = Math.Min((long)charge["started"], stop);
                charge["validUntil"] = stop;
                charge["kWhConsumed"] = kWh.ToString("0.00", CultureInfo.InvariantCulture);
                charge["priceInCents"] = cents;
                charge["taxInCents"] = (long)Math.Round(cents * 0.2);
                var n = int.Parse(((string)charge["chargeSessionId"]).Substring(2));
                charge["mCodeNumber"] = "EL" + (100000 + n);
                var customer = Customers.OfType<JObject>().First(c => c["charges"] != null && Charges(c).Contains(charge));
                if (customer["tickets"] == null)
                {
                    customer["tickets"] = new JArray();
                }
                // A history row (PaidParking / PurchasedTicket).
                ((JArray)customer["tickets"]).Add(new JObject
                {
                    ["purchaseType"] = "CHARGING",
                    ["ticketCode"] = site["ticketCode"],
                    ["zoneCode"] = site["ticketCode"],
                    ["zones"] = site["ticketCode"],
                    ["zoneDescription"] = site["description"],
                    ["mCodeNumber"] = charge["mCodeNumber"],
                    ["paymentId"] = 900000 + n,
                    ["kWhConsumed"] = kWh,
                    ["validFrom"] = charge["validFrom"],
                    ["validUntil"] = stop,
                    ["paymentReservedDate"] = charge["requested"],
                    ["price"] = Sek(cents)
                });
            }
            return "FINISHED";
        }
    }
}
