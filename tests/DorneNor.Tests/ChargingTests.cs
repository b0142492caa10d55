/*
 * Drives the charging tab of a simulated phone against a seeded backend: the outlet list and map,
 * starting and stopping charges, pending starts, lost connections, restarts, company accounts and
 * app links. Every test starts from OnChargingTab, which adds a customer to Phone.Server.Seed,
 * registers a new phone and opens the tab. ChooseOutlet and Start then walk through the outlet
 * list and the confirmation popup. Results are checked on the text screen, in the Settings values
 * and in the seeded customer's charges and tickets arrays, which the server fills as the app calls
 * it. A request named in Phone.Server.Unreachable is made to fail, and every test that sets it
 * clears it in finally.
 */
using System;
using System.Linq;
using DorneNor.Device;
using DorneNor.Shared;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorneNor.Tests
{
    // The charging tab against the backend's charging sites: E100 Sergels torg (nearest, starts at
    // once, related parking 1101), E200 Medborgarplatsen (starts after a pending while, per hour),
    // E300 Solna centrum.
    public class ChargingTests
    {
        // A phone on the charging tab, registered to a customer of the backend with a card (or none,
        // or company accounts).
        static Phone OnChargingTab(string number, bool card = true, JArray companyAccounts = null)
        {
            // The phone is created first but registers only after the customer has been seeded
            // below.
            var phone = Phones.New();
            // The msisdn is 46 followed by the number, which is the key that Charge and the other
            // lookups in these tests search on.
            var customer = new JObject
            {
                ["userId"] = "U" + number,
                ["msisdn"] = "46" + number,
                ["userName"] = "Kund " + number,
                ["preferredPaymentMethod"] = companyAccounts != null ? "Invoice" : "Card"
            };
            // A customer without a card gets no masked card number at all; the payment-method test
            // relies on that.
            if (card)
            {
                customer["maskedCardNumber"] = "**** **** **** 1111";
            }
            // preferredPaymentMethod was already set to Invoice above whenever accounts are given.
            if (companyAccounts != null)
            {
                customer["companyAccounts"] = companyAccounts;
            }
            ((JArray)Phone.Server.Seed["customers"]).Add(customer);
            // Seeding comes before Register, so the backend already has this customer when the
            // phone registers.
            Phones.Register(phone, number);
            phone.Tap("[flik] Ladda");
            return phone;
        }

        // Opens the outlet list of the nearest site and taps the outlet; the tab then shows the
        // tiles of the outlets of its charger.
        static string ChooseOutlet(Phone phone, string outlet)
        {
            phone.Tap("[Välj uttag]");
            phone.WaitFor("• " + outlet);
            phone.Tap("• " + outlet);
            // Waiting for "Uttag 1" makes the helper return only after the tab shows the charger's
            // tiles, not while the list is still on screen.
            return phone.WaitFor("Uttag 1");
        }

        // Taps start and confirms it in the popup; returns the screen after the confirmation.
        static string Start(Phone phone)
        {
            phone.Tap("[Starta laddning]");
            phone.WaitFor("== StartParkingInfoPopup");
            // The second tap on the same label presses the button in the popup that the first tap
            // opened.
            return phone.Tap("[Starta laddning]");
        }

        // The charging timer between two and nine seconds: one screen a second may come a little late.
        const string TimerAfterOneSecond = @"\. 00:00:0[2-9]";

        /// <summary>
        /// Polls with empty commands until the screen matches TimerAfterOneSecond or ten seconds
        /// pass, then returns the last screen; on a timeout the caller's assertion is what fails.
        /// </summary>
        static string TimerPastOneSecond(Phone phone)
        {
            var until = DateTime.Now.AddSeconds(10);
            // The loop body is empty because each phone.Do("") in the condition is itself the
            // poll.
            while (!System.Text.RegularExpressions.Regex.IsMatch(phone.Do(""), TimerAfterOneSecond) && DateTime.Now < until)
            {
            }
            return phone.Screen;
        }

        static JObject Charge(string number)
        {
            // Returns the last entry in the customer's charges array, which is the charge added by
            // the latest start.
            return (JObject)Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46" + number)["charges"].Last();
        }

        static bool Logged(string text)
        {
            // Any runs while the lock on Log.Lines is held, so no code that locks the same list
            // can change it during the scan.
            lock (Android.Util.Log.Lines)
            {
                return Android.Util.Log.Lines.Any(l => l.Contains(text));
            }
        }

        [Fact]
        public void TheListShowsTheNearestSiteFiltersSearchesAndPicksFromTheMap()
        {
            using (var phone = OnChargingTab("709000001"))
            {
                phone.Tap("[Välj uttag]");
                // Before a search only the nearest site's outlets are listed, so 2001-1 from
                // another site must be absent.
                var list = phone.WaitFor("• 1001-1");
                Assert.Contains("• 1001-1", list);
                Assert.DoesNotContain("2001-1", list);

                // Searching 2001 replaces the nearest site's outlets with the matching ones.
                phone.Do("type " + phone.Line("Sök") + " 2001");
                list = phone.WaitFor("• 2001-1");
                Assert.Contains("• 2001-1", list);
                Assert.DoesNotContain("1001-1", list);

                // Choosing the E100 pin on the map narrows the list back to that site.
                phone.Tap("[Karta]");
                phone.WaitFor("nål E100");
                phone.Tap("nål E100");
                phone.Tap("[E100, Sergels torg");
                list = phone.WaitFor("• 1001-1");
                Assert.DoesNotContain("2001-1", list);

                phone.Tap("• 1002-2");
                // Waiting for the third tile makes sure the whole charger is drawn before the
                // texts are checked.
                var tab = phone.WaitFor("Uttag 3");
                Assert.Contains("== ElectricView", tab);
                Assert.Contains("Elnord", tab);
                Assert.Contains("[E100, Sergels torg]", tab);
                Assert.Contains("1002-2", tab);
                Assert.Contains("Pris 4,50 kr/kWh", tab);
                Assert.Contains("Uttag 1", tab);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void StartingAfterTheConfirmationChargesAndTheTimerRuns()
        {
            using (var phone = OnChargingTab("709000002"))
            {
                ChooseOutlet(phone, "1001-1");
                // The first tap only opens the confirmation popup, which names the outlet.
                phone.Tap("[Starta laddning]");
                var popup = phone.WaitFor("== StartParkingInfoPopup");
                Assert.Contains("== StartParkingInfoPopup", popup);
                Assert.Contains("1001-1", popup);

                phone.Tap("[Starta laddning]");
                var tab = TimerPastOneSecond(phone);
                Assert.Matches(TimerAfterOneSecond, tab);
                Assert.Contains("[Stoppa laddning]", tab);
                // The server's delivered flag must be true; the bool? cast yields null when the
                // flag is missing, and the assertion then fails.
                Assert.True((bool?)Charge("709000002")["delivered"]);
                Assert.Empty(phone.Crashes);
            }
        }

        // A lost connection: the sites that cannot be fetched are reported and the list opens once
        // they can; a start whose delivery report is lost on the way has still started the charge.
        [Fact]
        public void ALostConnectionLeavesTheListToOpenLaterAndAStartedChargeShown()
        {
            using (var phone = OnChargingTab("709000015"))
            {
                // The fault is set after the tab has opened, so only the request for the sites
                // fails.
                Phone.Server.Unreachable = "APP_TICKET_OFFERINGS_REQUEST";
                try
                {
                    phone.Tap("[Välj uttag]");
                    Assert.Contains("== Alert: Fel\nKunde inte kontakta servern", phone.WaitFor("Kunde inte kontakta servern"));
                    phone.Do("answer 1");
                }
                finally
                {
                    Phone.Server.Unreachable = null;
                }
                // With the fault cleared, the same button opens the list.
                phone.Tap("[Välj uttag]");
                phone.WaitFor("• 1001-1");
                phone.Do("type " + phone.Line("Sök") + " 3001-2");
                phone.WaitFor("• 3001-2");
                phone.Tap("• 3001-2");
                phone.WaitFor("Uttag 1");

                // This time only the delivery report fails, while the start itself goes through.
                Phone.Server.Unreachable = "APP_DELIVERY_REPORT";
                try
                {
                    Start(phone);
                }
                finally
                {
                    Phone.Server.Unreachable = null;
                }
                var tab = phone.WaitFor("[Stoppa laddning]");
                Assert.DoesNotContain("== Alert", tab);
                Assert.Contains("[Stoppa laddning]", tab);
                // The missing delivered flag shows that the report never arrived, yet the session
                // id kept in Settings equals the charge's own id, so the app kept the charge as
                // started.
                Assert.Null(Charge("709000015")["delivered"]);
                Assert.Equal((string)Charge("709000015")["chargeSessionId"], Settings.ESessionId);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void StoppingIsPendingThenTheReceiptShowsEnergyAndPrice()
        {
            using (var phone = OnChargingTab("709000003"))
            {
                ChooseOutlet(phone, "1001-2");
                Start(phone);
                // Waiting for one second on the timer makes sure the charge is running before it
                // is stopped.
                phone.WaitFor(". 00:00:01");

                phone.Tap("[Stoppa laddning]");
                Assert.Contains("Laddningen stoppas", phone.WaitFor("Laddningen stoppas"));
                // The stop stays pending for a while, so the wait for the receipt is raised to 15
                // seconds.
                var receipt = phone.WaitFor("== ReceiptView", 15000);
                // Single also checks that the stop produced exactly one ticket for this customer.
                var ticket = (JObject)Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46709000003")["tickets"].Single();
                Assert.Contains("Energi", receipt);
                Assert.Contains((string)ticket["kWhConsumed"] + " kWh", receipt);
                // The price is formatted with the sv-SE culture so it matches the receipt: a price
                // of 12.5 becomes "12,50 SEK".
                Assert.Contains(((decimal)ticket["price"]).ToString("0.00", new System.Globalization.CultureInfo("sv-SE")) + " SEK", receipt);
                Assert.Contains((string)ticket["mCodeNumber"], receipt);
                Assert.Equal("CHARGING", (string)ticket["purchaseType"]);

                // Closing the receipt returns to a tab that offers a new start.
                Assert.Contains("[Starta laddning]", phone.Tap("[Stäng]"));
                Assert.Empty(phone.Crashes);
            }
        }

        // After a restart and after the tab is shown again, the charge still stops with one tap.
        [Fact]
        public void ReopeningTheAppDuringAChargeShowsItAndStopsIt()
        {
            string folder;
            using (var phone = OnChargingTab("709000004"))
            {
                ChooseOutlet(phone, "1001-3");
                Start(phone);
                phone.WaitFor("[Stoppa laddning]");
                // The folder is kept so that a second phone can reopen it while the charge is
                // still running.
                folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
            }
            using (var phone = new Phone(folder))
            {
                phone.Tap("[flik] Ladda");
                // The pattern ". 00:00:0" matches any timer value from 0 to 9 seconds.
                var tab = phone.WaitFor(". 00:00:0");
                Assert.Contains(". 00:00:0", tab);
                Assert.Contains("[Stoppa laddning]", tab);
                Assert.Contains("1001-3", tab);

                // Switching to the parking tab and back checks that the running charge survives
                // the tab being shown again.
                phone.Tap("[flik] Parkera");
                phone.Tap("[flik] Ladda");
                phone.WaitFor("[Stoppa laddning]");
                phone.Tap("[Stoppa laddning]");
                Assert.Contains("== ReceiptView", phone.WaitFor("== ReceiptView", 15000));
                Assert.Empty(phone.Crashes);
            }
        }

        // An outlet out of service shows its ban sign in the list; a tapped tile shows its outlet at once.
        [Fact]
        public void TheListMarksOutletsOutOfServiceAndATappedTileShowsItsOutlet()
        {
            using (var phone = OnChargingTab("709000014"))
            {
                phone.Tap("[Välj uttag]");
                phone.WaitFor("• 1001-1");
                // Splitting on the bullet makes every row begin with its outlet id, so each icon
                // can be checked against the right outlet.
                var rows = phone.Do("type " + phone.Line("Sök") + " 200").Split("• ");
                Assert.Contains(rows, r => r.StartsWith("2002-1") && r.Contains("(BanIcon)"));
                Assert.Contains(rows, r => r.StartsWith("2001-1") && r.Contains("(ChevronRight)"));

                phone.Tap("• 2001-2");
                phone.WaitFor("Uttag 1");
                // Outlet 2001-2 was chosen, but tapping tile 1 must switch the shown outlet to
                // 2001-1.
                var tab = phone.Tap("Uttag 1");
                Assert.Contains("2001-1", tab);
                Assert.DoesNotContain("2001-2", tab);

                // An outlet that is not free refuses the start with the server's text.
                phone.Tap("[E200, Medborgarplatsen]");
                phone.WaitFor("• 1001-1");
                // The start at 1002-1 is refused, and the alert carries the server's text.
                phone.Tap("• 1002-1");
                phone.WaitFor("Uttag 1");
                Start(phone);
                Assert.Contains("== Alert: Fel\nUttaget är inte ledigt.", phone.WaitFor("Uttaget är inte ledigt."));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void TheInfoSheetCallsOrMailsTheSupplier()
        {
            using (var phone = OnChargingTab("709000005"))
            {
                ChooseOutlet(phone, "1001-4");
                // The sheet is expected to show the supplier, the outlet, its price and power, and
                // who answers support.
                var sheet = phone.Tap("[Zoninformation]");
                Assert.Contains("== Val: Zoninformation", sheet);
                Assert.Contains("[Elnord Laddning AB]", sheet);
                Assert.Contains("1001-4", sheet);
                Assert.Contains("4,50 kr/kWh, upp till 22 kW.", sheet);
                Assert.Contains("besvaras av Elnord", sheet);

                // answer takes the row number of the sheet's button, which phone.Line finds.
                phone.Do("answer " + phone.Line("[Ring support]"));
                // The call and the mail are checked through the log lines, not on the screen.
                Assert.True(Logged("open tel:+46812345600"));
                phone.Tap("[Zoninformation]");
                phone.Do("answer " + phone.Line("[Mejla support]"));
                Assert.True(Logged("e-mail to support@elnord.example"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void TheRelatedParkingZoneIsChosenOnTheStartTab()
        {
            using (var phone = OnChargingTab("709000006"))
            {
                ChooseOutlet(phone, "1002-2");
                // The related parking popup is expected to show zone code 1101, the one tied to
                // site E100.
                var popup = phone.Tap("[Starta parkering]");
                Assert.Contains("== ElectricViewRelatedParking", popup);
                Assert.Contains("Zonkod: 1101", popup);

                phone.Tap("[Fortsätt]");
                // The wait ends when the parking tab shows the zone button, or after three
                // seconds.
                var start = phone.WaitFor("[1101]", 3000);
                Assert.Contains("[flik*] Parkera", start);
                Assert.Contains("[1101]", start);
                // The chosen zone is also kept in Settings.
                Assert.Equal("1101", Settings.Zone);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void AnAppLinkSelectsTheOutletByItsIdOrByTheProvider()
        {
            using (var phone = OnChargingTab("709000007"))
            {
                // The link names the charger and its provider, and the tab should open on E300
                // with its second tile.
                phone.Do("link https://zalrero.se/?screen=charge&outletId=C3001&providerCode=ELN");
                var tab = phone.WaitFor("Uttag 2");
                Assert.Contains("[flik*] Ladda", tab);
                Assert.Contains("[E300, Solna centrum]", tab);
                Assert.Contains("Uttag 2", tab);

                // The provider's own outlet id is expected to resolve to outlet 2001-2 at E200,
                // which is priced per hour.
                phone.Do("link https://zalrero.se/?screen=charge&outletId=LDK-77002&providerCode=LDK");
                tab = phone.WaitFor("2001-2");
                Assert.Contains("[E200, Medborgarplatsen]", tab);
                Assert.Contains("2001-2", tab);
                Assert.Contains("Pris 60,00 kr/tim", tab);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void AStartThatIsPendingIsPolledUntilItCharges()
        {
            using (var phone = OnChargingTab("709000008"))
            {
                phone.Tap("[Välj uttag]");
                phone.WaitFor("• 1001-1");
                phone.Do("type " + phone.Line("Sök") + " 2001-1");
                phone.WaitFor("• 2001-1");
                phone.Tap("• 2001-1");
                phone.WaitFor("Uttag 1");
                Start(phone);
                // A start at E200 first shows the pending text and the "[Startar...]" button.
                Assert.Contains("Laddningen startar", phone.WaitFor("Laddningen startar"));
                Assert.Contains("[Startar...]", phone.Screen);
                // Polling ends with the running timer and the stop button.
                Assert.Contains(". 00:00:0", phone.WaitFor("[Stoppa laddning]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ACompanyUserChoosesTheAccountTheChargeIsPaidBy()
        {
            // The customer has no card and one company account, so preferredPaymentMethod is
            // Invoice.
            var accounts = new JArray(new JObject { ["accountId"] = "CA9", ["name"] = "Test AB Service", ["noteRequirement"] = "OPTIONAL" });
            using (var phone = OnChargingTab("709000009", false, accounts))
            {
                ChooseOutlet(phone, "1002-3");
                Start(phone);
                // After the confirmation a popup offers the private choice next to the account.
                var popup = phone.WaitFor("[Privat]");
                Assert.Contains("[Privat]", popup);

                phone.Tap("[Test AB Service]");
                Assert.Matches(TimerAfterOneSecond, TimerPastOneSecond(phone));
                // The charge records the id of the account that was tapped.
                Assert.Equal("CA9", (string)Charge("709000009")["companyAccountId"]);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void WithoutAPaymentMethodTheUserIsAskedToChooseOne()
        {
            using (var phone = OnChargingTab("709000010", false))
            {
                ChooseOutlet(phone, "1002-2");
                Start(phone);
                var alert = phone.WaitFor("== Alert: Betalsätt");
                Assert.Contains("== Alert: Betalsätt", alert);

                // Choosing the later button leaves the tab with start still offered.
                Assert.Contains("[Starta laddning]", phone.Do("answer " + phone.Line("[Senare]")));
                // The ?. operator treats a customer with no charges array as having no charge,
                // just as FirstOrDefault does for an empty array.
                Assert.Null(Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46709000010")["charges"]?.FirstOrDefault());
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void WithTheConfirmationSwitchedOffTheChargeStartsAtOnce()
        {
            using (var phone = OnChargingTab("709000011"))
            {
                phone.Tap("[Meny]");
                phone.Tap("Inställningar");
                phone.WaitFor("== SettingsScreen");
                // The switch sits on the row after its label, hence Line + 1.
                phone.Do("toggle " + (phone.Line("Fråga efter registreringsnummer vid start") + 1));
                phone.Do("back");
                // After going back, the setting must read false.
                Assert.False(Settings.StartParkingConfirmation);

                ChooseOutlet(phone, "1001-4");
                // With the confirmation off, the first tap must start the charge without showing
                // the popup.
                var tab = phone.Tap("[Starta laddning]");
                Assert.DoesNotContain("StartParkingInfoPopup", tab);
                Assert.Contains("[Stoppa laddning]", phone.WaitFor("[Stoppa laddning]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ReturningToTheOutletListDoesNotRepeatItsOutlets()
        {
            using (var phone = OnChargingTab("709000012"))
            {
                phone.Tap("[Välj uttag]");
                phone.WaitFor("• 1002-1");
                phone.Tap("[Karta]");
                phone.WaitFor("nål E100");
                // Coming back from the map loads the list again.
                phone.Tap("[ic_arrow_back_black_24dp.png]");
                phone.WaitFor("• 1002-1");
                // The search is expected to list 1002-1; Single fails if reloading the list added
                // its outlets a second time.
                var list = phone.Do("type " + phone.Line("Sök") + " occupied");
                Assert.Single(list.Split('\n'), l => l.EndsWith("• 1002-1"));
                Assert.Empty(phone.Crashes);
            }
        }

        // A charge started at the charger with the customer's tag has no session of the app: the
        // app says so, shows the charge, and a stop has no session to send.
        [Fact]
        public void AChargeWithoutAnAppSessionCannotBeStoppedFromTheApp()
        {
            using (var phone = OnChargingTab("709000013"))
            {
                // Unix milliseconds from one minute ago, used both as the request time and the
                // start time.
                var started = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 60000;
                // This replaces the customer's charges with one charge at E300 that has no
                // chargeSessionId.
                Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46709000013")["charges"] = new JArray(new JObject
                {
                    ["siteId"] = "SITE-E300", ["chargerId"] = "C3001", ["chargerNumber"] = "1", ["publicOutletId"] = "3001-1",
                    ["requested"] = started, ["started"] = started
                });
                // The start is made at a different outlet from the seeded charge.
                ChooseOutlet(phone, "1002-2");
                Start(phone);
                var alert = phone.WaitFor("Du behöver logga in igen");
                Assert.Contains("Du behöver logga in igen", alert);

                phone.Do("answer 1");
                var tab = phone.WaitFor("[Stoppa laddning]");
                Assert.Contains("[Stoppa laddning]", tab);
                // The app keeps no session id, and tapping stop shows no alert.
                Assert.Equal("", Settings.ESessionId);
                Assert.DoesNotContain("== Alert", phone.Tap("[Stoppa laddning]"));
                Assert.Empty(phone.Crashes);
            }
        }
    }
}
