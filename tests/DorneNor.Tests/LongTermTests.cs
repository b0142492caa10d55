/*
 * Tests the long-term tab of a simulated phone: cards for permits and long-term tickets, buying
 * and extending tickets, company accounts, permit applications with personal numbers, manual
 * applications, paying permits, changing plates and outages. LongTermPhone seeds a customer
 * through Customer, registers a new phone by sending the number and activating it, and opens the
 * tab. Choose, Buy and Apply then work the add screen row by row. Permit and Ticket build JSON in
 * the server's shapes with times from Ms, while Day formats local dates to compare with the card
 * texts. Checks read the text screen, usually through Sees to wait for chains of server answers,
 * and the seeded JSON.
 */
using System;
using System.Linq;
using DorneNor.Device;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorneNor.Tests
{
    // The long-term tab: permits and long-term tickets, on the phone against the replacement server.
    public class LongTermTests
    {
        /// <summary>
        /// Twelve digits, century included; tests use it for an applicant who gets through the age
        /// check.
        /// </summary>
        const string Adult = "198112189876";

        // A customer the server already knows, with a card, and with the permits and tickets given
        // (in the server's shapes), registered on a new phone that has opened the long-term tab.
        static Phone LongTermPhone(string number, string personalNumber = null, JArray accounts = null, JArray permits = null, JArray tickets = null)
        {
            var phone = Phones.New();
            // Customer runs before registration so the server already knows this number with its
            // card; companyAccounts is then set to the accounts given, which may be null.
            Customer(number, personalNumber, permits, tickets)["companyAccounts"] = accounts;
            Phones.SendNumber(phone, number);
            // Like the registration in the account tests, the "(av)" row is switched before
            // activating.
            phone.Do("toggle " + phone.Line("(av)"));
            phone.Tap("[Aktivera]");
            phone.WaitFor("[flik*]");
            phone.Tap("] Långtid");
            // With no permits and no tickets the tab opens the add screen directly; otherwise the
            // wait is for the first card's bullet.
            phone.WaitFor(permits == null && tickets == null ? "== LongTermParkingAddNewScreen" : "• ");
            return phone;
        }

        // The screen once it shows the text: a chain of server answers may take a moment.
        static string Sees(Phone phone, string text)
        {
            var screen = phone.WaitFor(text);
            Assert.Contains(text, screen);
            return screen;
        }

        static JObject Customer(string number, string personalNumber, JArray permits = null, JArray tickets = null)
        {
            // userId and msisdn are both built from the number, and missing permits or tickets
            // become empty arrays that tests can later add to.
            var customer = new JObject
            {
                ["userId"] = "LT" + number,
                ["msisdn"] = "46" + number,
                ["userName"] = number,
                ["personalIdentityNumber"] = personalNumber,
                ["preferredPaymentMethod"] = "Card",
                ["maskedCardNumber"] = "**** 1111",
                ["permits"] = permits ?? new JArray(),
                ["tickets"] = tickets ?? new JArray()
            };
            ((JArray)Phone.Server.Seed["customers"]).Add(customer);
            // The object is returned after it has been added to the seed, so later edits by the
            // caller reach the server's data.
            return customer;
        }

        /// <summary>
        /// Unix milliseconds in UTC for now plus the days; Ms(-2), for instance, is two days ago,
        /// in the form validUntil takes.
        /// </summary>
        static long Ms(double days)
        {
            return DateTimeOffset.UtcNow.AddDays(days).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Uses local time, unlike Ms, because the cards show local dates such as Day(2) in
        /// yyyy-MM-dd.
        /// </summary>
        static string Day(double days)
        {
            return DateTime.Now.AddDays(days).ToString("yyyy-MM-dd");
        }

        // A long-term ticket of Norrby's zone N100 (or another) valid from now for the days given.
        static JObject Ticket(string plate, double days, string zone = "N100")
        {
            // The price runs at 60 a day, so Ticket(plate, 3) costs 180; validFrom is now and
            // validUntil is the given days later, and the zone picks the description and company
            // code.
            return new JObject
            {
                ["productType"] = "LONG_TERM",
                ["purchaseType"] = "PARKING",
                ["registrationNumber"] = plate,
                ["ticketCode"] = zone,
                ["zones"] = zone,
                ["zoneDescription"] = zone == "N100" ? "Stationsgatan" : "Sjöstadsgaraget",
                ["companyDivisionCode"] = zone == "N100" ? "NBY" : "SJO",
                ["restriction"] = "NONE",
                ["zoneCode"] = zone,
                ["mCodeNumber"] = "4711" + plate,
                ["paymentId"] = 4711,
                ["price"] = 60 * days,
                ["validFrom"] = Ms(0),
                ["validUntil"] = Ms(days)
            };
        }

        // A permit of Norrby's zone Boende Centrum; validUntil in days from now, if any.
        static JObject Permit(string plate, string status, double? days = null)
        {
            // When days is null, validUntil is stored as a JSON null, as for unpaid or pending
            // permits.
            return new JObject
            {
                ["permitId"] = "P-" + plate,
                ["registrationNumber"] = plate,
                ["companyDivisionCode"] = "NBY",
                ["companyDescription"] = "Norrby kommun",
                ["status"] = status,
                ["orderCode"] = "B1",
                ["zoneDescription"] = "Boende Centrum",
                ["zoneCode"] = "NB-BOENDE",
                ["validUntil"] = days == null ? null : Ms(days.Value)
            };
        }

        // On the add screen: picks the plate (adding it to the phone's cars if new) and the zone.
        static void Choose(Phone phone, string plate, string company, string zone)
        {
            // The plate picker is opened from the row under its label.
            phone.Do("tap " + (phone.Line("Välj registreringsnummer") + 1));
            if (!phone.Screen.Contains("• " + plate))
            {
                // The new-car popup may already be open, so + is tapped only when the screen does
                // not show it.
                if (!phone.Screen.Contains("NewCarPopupPage"))
                {
                    phone.Tap("[+]");
                }
                // type 2 writes the plate into the popup's second row, and Spara saves it.
                phone.Do("type 2 " + plate);
                phone.Tap("[Spara]");
            }
            else
            {
                phone.Tap("• " + plate);
            }
            // Zones come from the server, so the helper waits for the company to appear before
            // tapping it and then the zone.
            phone.Do("tap " + (phone.Line("Välj zon") + 1));
            phone.WaitFor("• " + company);
            phone.Tap("• " + company);
            phone.Tap("• " + zone);
        }

        // Chooses plate, zone and the days (+ on the first row), confirms and answers the price.
        static string Buy(Phone phone, string plate, string zone, int days, string company = "Norrby kommun")
        {
            Choose(phone, plate, company, zone);
            // Each tap on + adds one day.
            for (var i = 0; i < days; i++)
            {
                phone.Tap("[+]");
            }
            phone.Tap("[Skapa parkering]");
            // The price alert is awaited before its first button confirms it, and the screen after
            // that answer is returned.
            phone.WaitFor("== Alert");
            return phone.Do("answer 1");
        }

        // Picks plate and company, the permit zone, and applies.
        static string Apply(Phone phone, string plate, string company = "Norrby kommun")
        {
            // Choosing "Tillstånd" as the zone is what leads to the permit application button.
            Choose(phone, plate, company, "Tillstånd");
            return phone.Tap("[Ansök om tillstånd]");
        }

        // One card per permit and ticket, with the texts and button of its state.
        [Fact]
        public void TheListHasACardPerPermitAndTicketAndInfoOpensTheTicket()
        {
            // Four permits: approved and unpaid, approved with validity ending two days ago,
            // pending, and paid for 200 days; there is also one two-day ticket.
            var permits = new JArray(Permit("AAA111", "APPROVED"), Permit("BBB222", "APPROVED", -2), Permit("CCC333", "PENDING"), Permit("DDD444", "PAID", 200));
            using (var phone = LongTermPhone("708000011", Adult, null, permits, new JArray(Ticket("ABC123", 2))))
            {
                // Splitting on the bullet leaves the heading in cards[0], so cards 1 to 4 are the
                // permits in seed order and card 5 is the ticket.
                var cards = phone.Screen.Split("• ");
                Assert.Contains("Ansökan är godkänd. Betala för att aktivera tillståndet.\n", cards[1]);
                Assert.Contains("[Betala tillstånd]", cards[1]);
                Assert.Contains("Ej giltig", cards[2]);
                Assert.Contains("[Betala tillstånd]", cards[2]);
                Assert.Contains("Väntar på besked", cards[3]);
                // A pending permit shows no button, which the missing bracket proves.
                Assert.DoesNotContain("[", cards[3]);
                Assert.Contains("Tillståndet gäller till: " + Day(200), cards[4]);
                Assert.Contains("[Skapa parkering]", cards[4]);
                Assert.Contains("ABC123", cards[5]);
                Assert.Contains("Zonnummer: N100", cards[5]);
                Assert.Contains("Giltig till: " + Day(2), cards[5]);
                Assert.Contains("[Byt registreringsnummer]", cards[5]);
                Assert.Contains("[Förläng parkering]", cards[5]);
                // The info popup shows the ticket's zone description, zone and the beginning of
                // its code number.
                var screen = phone.Tap("[Info]");
                Assert.Contains("== InfoTicketPopup", screen);
                Assert.Contains("Stationsgatan", screen);
                Assert.Contains("N100", screen);
                Assert.Contains("4711", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void BuyALongTermTicket()
        {
            using (var phone = LongTermPhone("708000020"))
            {
                // Paid parkings in the history, numbered from 5001 as the seed customer's are.
                var history = (JArray)Phone.Server.Seed["customers"].Last(c => (string)c["msisdn"] == "46708000020")["tickets"];
                // Ids 5001 to 5100 fill the history before the purchase, so a new id that repeated
                // any of them would be caught below.
                for (var id = 5001; id <= 5100; id++)
                {
                    history.Add(new JObject { ["purchaseType"] = "PARKING", ["paymentId"] = id });
                }
                // An empty list opens the add screen.
                Assert.Contains("== LongTermParkingAddNewScreen", phone.Screen);
                Choose(phone, "DEF456", "Norrby kommun", "N100");
                phone.Tap("[+]");
                phone.Tap("[+]");
                // Two taps on + and one on - leave one day, which row 15 of the picker shows.
                Assert.Contains("[-]\n 15. 1\n", phone.Tap("[-]"));
                phone.Tap("[Skapa parkering]");
                // One day is expected to cost 60 SEK, and the alert also shows the time as one
                // day.
                var screen = Sees(phone, "Beräknat pris: 60 SEK");
                Assert.Contains("Tid: 1 dag", screen);
                phone.Do("answer 1");
                Assert.Contains("Giltig till: " + Day(1), Sees(phone, "• DEF456"));
                // The new ticket's id is no other ticket's.
                Assert.Single(history, t => (long)t["paymentId"] == (long)history.Last["paymentId"]);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ACompanyUserChoosesTheAccountFirst()
        {
            // Json.NET accepts the single-quoted JSON; the customer gets one company account.
            var accounts = JArray.Parse("[{ 'accountId': 'LA1', 'name': 'Åkeri Service', 'noteRequirement': 'NO_NOTE' }]");
            using (var phone = LongTermPhone("708000021", null, accounts))
            {
                // Another customer is seeded with a five-day ticket in zone S10, where the
                // purchase that follows is refused.
                Customer("708000029", null, null, new JArray(Ticket("STU901", 5, "S10")));
                // A refusal after the choice shows the server's text on the phone that has just registered.
                Buy(phone, "JKL012", "S10", 1, "Sjöstads samfällighet");
                // The account popup comes up before the server answers the purchase.
                Sees(phone, "== CompanyAccountPopup");
                phone.Tap("[Åkeri Service]");
                Assert.Contains("== Alert: Fel", Sees(phone, "Sjöstadsgaraget är fullt."));
                phone.Do("answer 1");
                // The same plate in zone N100 goes through once the account is chosen.
                Buy(phone, "JKL012", "N100", 1);
                var screen = Sees(phone, "== CompanyAccountPopup");
                Assert.Contains("[Privat]", screen);
                phone.Tap("[Åkeri Service]");
                Assert.Contains("== LongTimeParkingMainScreen", Sees(phone, "• JKL012"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void MissingPlateZoneOrTimeShowTheirAlerts()
        {
            using (var phone = LongTermPhone("708000022"))
            {
                // With nothing chosen, the first alert asks for both the plate and the zone.
                Assert.Contains("Välj registreringsnummer och zon.", phone.Tap("[Skapa parkering]"));
                phone.Do("answer 1");
                Choose(phone, "MNO345", "Norrby kommun", "N100");
                // Once the plate and zone are chosen, only the missing time is reported.
                Assert.Contains("== Alert: Ingen tid vald", phone.Tap("[Skapa parkering]"));
                Assert.Empty(phone.Crashes);
            }
        }

        // Zone N100 sells up to 10 days ahead; the remaining minutes of the running ticket count
        // from now in UTC, so a phone west of UTC too may add the 7 days left.
        [Fact]
        public void ExtendATicketFromItsCardUpToTheZonesLimit()
        {
            // TZ is saved and set to a zone west of UTC; ClearCachedData makes TimeZoneInfo read
            // the local zone again, which on Unix comes from TZ.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                using (var phone = LongTermPhone("708000030", null, null, null, new JArray(Ticket("PQR678", 3))))
                {
                    phone.Tap("[Förläng parkering]");
                    var screen = Sees(phone, "• Dagar");
                    Assert.Contains("[PQR678]", screen);
                    Assert.Contains("[N100, Stationsgatan]", screen);
                    // Eight taps on + stop at seven days: the three days still running plus seven
                    // reach the zone's ten-day limit.
                    for (var i = 0; i < 8; i++)
                    {
                        phone.Tap("[+]");
                    }
                    Assert.Contains("[-]\n 15. 7\n", phone.Screen);
                    phone.Tap("[Skapa parkering]");
                    phone.Do("answer 1");
                    // The extended ticket is then valid until ten days from now.
                    screen = Sees(phone, "Giltig till: " + Day(10));
                    // One card for the plate shows that the ticket was extended, not bought a
                    // second time.
                    Assert.Single(screen.Split("\n"), l => l.Contains("• PQR678"));
                    Assert.Empty(phone.Crashes);
                }
            }
            finally
            {
                // TZ is restored even after a failure, and the cache is cleared again so other
                // tests see the normal zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        // A refusal answered as a ticket response shows the server's text.
        [Fact]
        public void AFullGarageRefusesWithTheServersText()
        {
            using (var phone = LongTermPhone("708000031"))
            {
                // A ticket of another customer in S10 is seeded before the purchase there, which
                // the server refuses.
                Customer("708000039", null, null, new JArray(Ticket("VWX234", 5, "S10")));
                Buy(phone, "YZA567", "S10", 1, "Sjöstads samfällighet");
                Assert.Contains("== Alert: Fel", Sees(phone, "Sjöstadsgaraget är fullt."));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ApplyForAPermitAfterGivingThePersonalNumber()
        {
            using (var phone = LongTermPhone("708000040"))
            {
                // Applying without a personal number opens the popup that asks for one.
                Apply(phone, "BCD890");
                Sees(phone, "Du har inte angett något personnummer.");
                // The first number typed leads back to the popup, and the hyphenated one entered
                // next is accepted.
                phone.Do("type 2 199002145672");
                phone.Tap("[Spara]");
                phone.Tap("[Ansök om tillstånd]");
                Sees(phone, "== AddPersonalIdentityNumberPopupPage");
                phone.Do("type 2 19900214-5671");
                phone.Tap("[Spara]");
                phone.Tap("[Ansök om tillstånd]");
                var screen = Sees(phone, "• BCD890");
                Assert.Contains("Ansökan är godkänd. Betala för att aktivera tillståndet.", screen);
                // The new permit is shown as approved and awaiting payment, without "Ej giltig".
                Assert.DoesNotContain("Ej giltig", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        // A ten-digit number of someone born in this century is saved with its own century.
        [Fact]
        public void TheNumberPopupSavesATenDigitPersonalNumberWithTheCenturyOfTheBirth()
        {
            using (var phone = LongTermPhone("708000043"))
            {
                Apply(phone, "KLM789");
                Sees(phone, "Du har inte angett något personnummer.");
                // Ten digits with a hyphen, 050101-2348, must be stored as 200501012348, with 20
                // as the century.
                phone.Do("type 2 050101-2348");
                phone.Tap("[Spara]");
                var customer = Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46708000043");
                Assert.Equal("200501012348", (string)customer["personalIdentityNumber"]);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void RefusedApplicationsShowTheAppsOwnTexts()
        {
            using (var phone = LongTermPhone("708000041", Adult))
            {
                // Another customer holds a paid permit for EFG123, so an application for the same
                // plate is refused with the app's own text.
                Customer("708000049", Adult, new JArray(Permit("EFG123", "PAID", 100)));
                Apply(phone, "EFG123");
                Sees(phone, "Du har redan ett giltigt tillstånd");
            }
            using (var phone = LongTermPhone("708000042", "201205051236"))
            {
                // This applicant uses the personal number given to LongTermPhone and gets the
                // age-limit text.
                Apply(phone, "HIJ456");
                Sees(phone, "Åldergränsen för att ansöka om tillstånd är 18 år.");
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void AManualApplicationAfterAnAutoDenial()
        {
            using (var phone = LongTermPhone("708000050", Adult, null, new JArray(Permit("SVEA1", "AUTO_DENIED"))))
            {
                // The first tap opens the manual popup; the second sends it empty and gets the
                // missing-details alert.
                Assert.Contains("== ManualPermitPopup", phone.Tap("[Skicka ansökan]"));
                Assert.Contains("== Alert: Uppgifter saknas", phone.Tap("[Skicka ansökan]"));
                phone.Do("answer 1");
                // phone.Line("<>") finds the empty free-text row that the explanation is typed
                // into.
                phone.Do("type " + phone.Line("<>") + " Jag bor på Storgatan 1 sedan mars.");
                // With a text but no zone, the zone alert comes next.
                Assert.Contains("== Alert: Ingen zon vald", phone.Tap("[Skicka ansökan]"));
                phone.Do("answer 1");
                phone.Tap("[Boende Söder]");
                phone.Tap("[Skicka ansökan]");
                Sees(phone, "== Alert: Skickat");
                phone.Do("answer 1");
                // The sent application turns the card into a pending one.
                Assert.Contains("Ansökan väntar på handläggning.", Sees(phone, "Väntar på besked"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void PayAPermitAndBuy30DayParkingUnderIt()
        {
            using (var phone = LongTermPhone("708000060", Adult, null, new JArray(Permit("KLM234", "APPROVED"))))
            {
                // Paying asks for confirmation first.
                Assert.Contains("Vill du betala tillståndet för KLM234", phone.Tap("[Betala tillstånd]"));
                phone.Do("answer 1");
                // A paid permit is valid for one year from today.
                Sees(phone, "Tillståndet gäller till: " + DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"));
                // Creating a parking under the paid permit offers a 30-day product at 500.
                Assert.Contains("[30d Boendeparkering, pris 500:-]", phone.Tap("[Skapa parkering]"));
                phone.Tap("[30d Boendeparkering");
                phone.Do("answer 2");
                phone.Do("answer 1");
                // The first purchase makes the ticket valid for 30 days.
                Sees(phone, "Giltig till: " + Day(30));
                phone.Tap("[Förläng parkering]");
                phone.Tap("[30d Boendeparkering");
                phone.Do("answer 1");
                phone.Do("answer 1");
                // The extension adds another 30 days, so the next draw date is Day(60).
                Sees(phone, "Nästa dragning: " + Day(60));
                Assert.Contains("Vill du avsluta autobetalningen för KLM234", phone.Tap("[Avsluta autobetalning]"));
                phone.Do("answer 1");
                // Ending the automatic payment keeps validity up to Day(60) but drops the next
                // draw date and offers the extension again.
                var screen = Sees(phone, "Giltig till: " + Day(60));
                Assert.DoesNotContain("Nästa dragning", screen);
                Assert.Contains("[Förläng parkering]", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void RenewAPermitThatExpiresWithin30Days()
        {
            using (var phone = LongTermPhone("708000061", Adult, null, new JArray(Permit("NOP567", "PAID", 10))))
            {
                // The permit expires in ten days, so a renewal is offered.
                Assert.Contains("Förläng tillstånd för NOP567", phone.Tap("[Förläng tillstånd]"));
                var screen = phone.Do("answer 1");
                Assert.Contains("== LongTermParkingAddNewScreen", screen);
                Assert.Contains("[NOP567]", screen);
                phone.Tap("[Ansök om tillstånd]");
                Sees(phone, "[Betala tillstånd]");
                phone.Tap("[Betala tillstånd]");
                phone.Do("answer 1");
                // The renewal counts from the current end, so validity reaches today plus ten days
                // plus one year.
                Sees(phone, "Tillståndet gäller till: " + DateTime.Now.AddDays(10).AddYears(1).ToString("yyyy-MM-dd"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ChangeThePlateOnARunningTicket()
        {
            using (var phone = LongTermPhone("708000070", null, null, null, new JArray(Ticket("QRS890", 1))))
            {
                phone.Tap("[Byt registreringsnummer]");
                // Entering the plate the ticket already has gives the same-plate alert.
                phone.Do("type 2 QRS890");
                Assert.Contains("== Alert: Samma registreringsnummer", phone.Tap("[Spara]"));
                phone.Do("answer 1");
                // + starts a new plate, which is typed into row 2.
                phone.Tap("[+]");
                phone.Do("type 2 TUV123");
                Assert.Contains("QRS890 till TUV123", phone.Tap("[Spara]"));
                phone.Do("answer 1");
                // After the change the card shows only the new plate.
                Assert.DoesNotContain("QRS890", Sees(phone, "• TUV123"));
                Assert.Empty(phone.Crashes);
            }
        }

        // While the server is out, paying a permit, a manual application and the price of a new
        // ticket each show an error, and their buttons work again afterwards.
        [Fact]
        public void AnOutageShowsAnErrorAndLeavesTheButtonsWorking()
        {
            using (var phone = LongTermPhone("708000090", Adult, null, new JArray(Permit("RST789", "APPROVED"), Permit("UVW012", "AUTO_DENIED"))))
            {
                try
                {
                    // Each outage is switched on just before the step that must fail and off once
                    // its alert is closed, so the next tap shows that the button still works.
                    Phone.Server.Unavailable = true;
                    phone.Tap("[Betala tillstånd]");
                    phone.Do("answer 1");
                    Sees(phone, "== Alert: Fel");
                    phone.Do("answer 1");
                    Phone.Server.Unavailable = false;
                    // The question coming back shows that the pay button works again; it is then
                    // closed with the second button.
                    Assert.Contains("Vill du betala tillståndet för RST789", phone.Tap("[Betala tillstånd]"));
                    phone.Do("answer 2");

                    phone.Tap("[Skicka ansökan]");
                    phone.Do("type " + phone.Line("<>") + " Jag bor på Storgatan 1 sedan mars.");
                    phone.Tap("[Boende Söder]");
                    Phone.Server.Unavailable = true;
                    // The outage hits the manual application just as it is sent.
                    phone.Tap("[Skicka ansökan]");
                    Sees(phone, "== Alert: Fel");
                    phone.Do("answer 1");
                    Phone.Server.Unavailable = false;
                    phone.Tap("[Skicka ansökan]");
                    Sees(phone, "== Alert: Skickat");
                    phone.Do("answer 1");

                    // After the application the list offers a new parking.
                    phone.WaitFor("[Ny parkering]");
                    phone.Tap("[Ny parkering]");
                    Choose(phone, "XYZ345", "Norrby kommun", "N100");
                    phone.Tap("[+]");
                    Phone.Server.Unavailable = true;
                    phone.Tap("[Skapa parkering]");
                    var screen = Sees(phone, "Kontrollera din internetanslutning");
                    // Without the server no price estimate may appear.
                    Assert.DoesNotContain("Beräknat pris", screen);
                    phone.Do("answer 1");
                    Phone.Server.Unavailable = false;
                    phone.Tap("[Skapa parkering]");
                    Sees(phone, "Beräknat pris: 60 SEK");
                    Assert.Empty(phone.Crashes);
                }
                finally
                {
                    // The flag is also reset in finally in case an assertion fails while it is on.
                    Phone.Server.Unavailable = false;
                }
            }
        }

        [Fact]
        public void TheEmptyUserIdAlertLeavesTheButtonsWorking()
        {
            using (var phone = LongTermPhone("708000080"))
            {
                Choose(phone, "WXY456", "Norrby kommun", "N100");
                // The user id is cleared after the choices are made, so the create button meets
                // the empty-user-id alert; afterwards the zone button must still open the
                // companies list.
                Shared.Settings.UserId = "";
                phone.Tap("[Skapa parkering]");
                phone.Do("answer 1");
                Assert.Contains("== CompaniesListScreen", phone.Tap("[N100, Stationsgatan]"));
            }
        }

        [Fact]
        public void DeletingAPlateLeavesALongerPlateEndingWithIt()
        {
            using (var phone = LongTermPhone("708000081"))
            {
                // Two plates are added, XABC12 and then ABC12, where the shorter one is the ending
                // of the longer.
                phone.Tap("[Välj registreringsnummer]");
                phone.Do("type 2 XABC12");
                phone.Tap("[Spara]");
                phone.Tap("[XABC12]");
                phone.Tap("[+]");
                phone.Do("type 2 ABC12");
                phone.Tap("[Spara]");
                phone.Tap("[ABC12]");
                // The delete control sits on the row after ABC12's bullet, and answer 1 confirms
                // the deletion.
                phone.Do("tap " + (phone.Line("• ABC12") + 1));
                phone.Do("answer 1");
                var screen = phone.Do("tap " + (phone.Line("Välj registreringsnummer") + 1));
                // Exactly one [X] row is left, so deleting ABC12 must not have taken XABC12 with
                // it.
                Assert.Single(screen.Split("\n"), l => l.Contains("[X]"));
                Assert.Empty(phone.Crashes);
            }
        }
    }
}
