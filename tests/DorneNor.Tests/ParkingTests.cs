/*
 * Drives registered test phones through scripted UI commands and checks the text screens they
 * return, covering plates, the zone list, the map, prices, parking starts, reminders and long-term
 * zone lists. Every fact opens its own phone and checks that no crashes were recorded. The static
 * helpers at the bottom find the header buttons by their screen row, fill in the plate popup and
 * pick zones through the list search. Several facts therefore share one sequence: add a plate,
 * pick a zone, tap start once for the confirmation and once more to buy. Facts that need unusual
 * data edit the shared server seed and put it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DorneNor.Device;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorneNor.Tests
{
    // Short-term parking on the start tab: car, zone (list, map, link), time and price, start,
    // reminders; and the zone lists of the long-term tab's companies.
    // Zones and tariffs come from the "parkingZones" of stubs/Server/seed.json; the phone stands at
    // 59.3293,18.0686, inside zone 1100.
    public class ParkingTests
    {
        [Fact]
        public void PlateButtonAddsChecksPicksAndDeletesPlates()
        {
            // This phone has no plates, so the first tap opens the popup directly. The next three
            // saves exercise the length rules: one character is too short, 13 characters exceed
            // the limit of 12, and "abc-123-4567" is accepted after a warning as ABC1234567,
            // upper-cased with its hyphens dropped.
            using (var phone = Phones.Registered("706000101"))
            {
                // With no plates saved the new-plate popup opens by itself.
                Assert.Contains("== NewCarPopupPage", phone.Do("tap " + PlateButton(phone)));
                Assert.Contains("== Alert: För kort", SavePlate(phone, "a"));
                phone.Do("answer 1");
                Assert.Contains("högst 12 tecken", SavePlate(phone, "abcdefghijklm"));
                phone.Do("answer 1");
                Assert.Contains("== Alert: Långt registreringsnummer", SavePlate(phone, "abc-123-4567"));
                Assert.Contains("[ABC1234567]", phone.Do("answer 1"));

                // Later plates are added through the list's "+" button. "kjl 601" is stored as
                // KJL601 without the space, and saving KJL601 again hits the duplicate alert.
                phone.Do("tap " + PlateButton(phone));
                phone.Tap("[+]");
                Assert.Contains("[KJL601]", SavePlate(phone, "kjl 601"));
                phone.Do("tap " + PlateButton(phone));
                phone.Tap("[+]");
                Assert.Contains("== Alert: Finns redan", SavePlate(phone, "KJL601"));
                phone.Do("answer 1");
                phone.Tap("[Stäng]");

                // Tapping a row in the plate list selects that plate, and the plate button then
                // shows it.
                Assert.Contains("[ABC1234567]", phone.Tap("• ABC1234567"));
                phone.Do("tap " + PlateButton(phone));
                // The delete control sits on the row right below each plate entry. Confirming the
                // question removes KJL601 and leaves ABC1234567 in the list.
                Assert.Contains("Vill du ta bort KJL601", phone.Do("tap " + (phone.Line("• KJL601") + 1)));
                var list = phone.Do("answer 1");
                Assert.DoesNotContain("KJL601", list);
                Assert.Contains("• ABC1234567", list);
                Assert.Contains("[ABC1234567]", phone.Tap("[<]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ZoneListShowsLastPickedAndClosestZonesSearchesAndSetsTheZone()
        {
            using (var phone = Phones.Registered("706000102"))
            {
                // Only the first opening of the zone list asks the server for offerings. ServerLog
                // captures what the server printed during that tap.
                var log = ServerLog(() => phone.Do("tap " + ZoneButton(phone)));
                Assert.Contains("<- APP_TICKET_OFFERINGS_REQUEST", log);
                var screen = phone.WaitFor("Närmaste zoner");
                Assert.DoesNotContain("Senast valda zoner", screen);
                Assert.Matches(@"• 1100\n.*Riksgatan\n.*< 50 m\n", screen);
                Assert.Matches(@"• 1101\n.*Drottninggatan\n.*590 m\n", screen);
                // 34 zones: the 25 closest are listed, the farthest ring zones are not.
                Assert.Equal(25, Regex.Matches(screen, @"\. • \d{4}\n").Count);
                Assert.DoesNotContain("• 5024", screen);

                // The search matches names as well as codes. The words for 5024 find it although
                // it lies outside the nearest 25, and a street name filters out 1100.
                phone.Do("type " + phone.Line("Sök") + " infartsparkering 24");
                Assert.Contains("• 5024", phone.Screen);
                phone.Do("type " + phone.Line("Sök") + " götgatan");
                Assert.DoesNotContain("• 1100", phone.Screen);
                // Cleared, the search shows the nearest zones again.
                Assert.Contains("• 1100", phone.Do("type " + phone.Line("Sök") + " "));
                // Tapping a search hit sets the zone on the start tab; for 1304 the slider stands
                // at step 3 of 0-47.
                screen = phone.Tap("• 1304");
                Assert.Contains("[1304]", screen);
                Assert.Contains("Södermalm, Götgatan", screen);
                Assert.Contains("reglage 3 (0-47)", screen);

                // Zones picked for a parking come back first, newest on top; the offerings are
                // kept until midnight.
                AddPlate(phone, "ZON602");
                // Each zone is picked and its confirmation popup opened and cancelled, so it
                // counts as picked for a parking without a ticket being bought. The loop and the
                // reopening of the list together must send no new offerings request.
                log = ServerLog(() =>
                {
                    foreach (var zone in new[] { "1101", "1102", "1203", "1304" })
                    {
                        PickZone(phone, zone);
                        phone.Tap("[Starta parkering]");
                        phone.Tap("[Avbryt]");
                    }
                    phone.Do("tap " + ZoneButton(phone));
                    phone.WaitFor("Närmaste zoner");
                });
                Assert.DoesNotContain("APP_TICKET_OFFERINGS_REQUEST", log);
                // Only the three newest picks appear, newest first, each zone row followed by
                // three detail rows. 1101, the oldest, is gone before the nearest-zone section
                // begins.
                Assert.Matches(@"Senast valda zoner\n.*• 1304\n(.*\n){3}.*• 1203\n(.*\n){3}.*• 1102\n(.*\n){3}.*Närmaste zoner", phone.Screen);
                // A section row is no zone: its tap does nothing.
                Assert.Contains("== ZoneView", phone.Tap("• Senast valda zoner"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void MapShowsZonesAndATapInAPolygonOffersItsPriceAndSelection()
        {
            using (var phone = Phones.Registered("706000103"))
            {
                // The map is reached from the zone list, and "• nål" marks the pin at the phone's
                // position in zone 1100.
                phone.Do("tap " + ZoneButton(phone));
                phone.WaitFor("[Karta]");
                phone.Tap("[Karta]");
                var screen = phone.WaitFor("• nål");
                Assert.Contains("karta Street kring 59,3293,18,0686", screen);
                Assert.Contains("• nål 1100, Riksgatan - Tryck här för att välja", screen);
                // The image button switches the map style from Street to Hybrid and back.
                Assert.Contains("karta Hybrid", phone.Tap("[bild]"));
                Assert.Contains("karta Street", phone.Tap("[bild]"));

                // "map lat lon" taps the map at a coordinate. A point in 1304 shows its tariff and
                // a select button, a point outside every zone shows no select button, and the
                // phone's own position shows 1100's tariff.
                screen = phone.Do("map 59.3160 18.0725");
                Assert.Contains("30 kr/tim. Avgiftsfritt om parkeringen avslutas inom 10 min. Längsta tid 1 dygn.", screen);
                Assert.Contains("[Välj zon 1304, Södermalm, Götgatan]", screen);
                Assert.DoesNotContain("[Välj zon", phone.Do("map 59.3200 18.0900"));
                screen = phone.Do("map 59.3293 18.0686");
                Assert.Contains("55 kr/tim. Längsta tid 12 tim.", screen);

                // Selecting from the map sets the zone with the default estimate: 110 SEK is two
                // hours at 55 kr/tim.
                screen = phone.Tap("[Välj zon 1100, Riksgatan]");
                Assert.Contains("[1100]", screen);
                Assert.Contains("Riksgatan", screen);
                Assert.Contains("Beräknat pris: 110 SEK", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void MapTapNextToTheEdgeOfAnEarlierZoneGivesTheZoneTapped()
        {
            using (var phone = Phones.Registered("706000112"))
            {
                // Zone 1102 laid for the test along the upper edges of 1304, which comes later in
                // the list.
                var zone = (JObject)Phone.Server.Seed["parkingZones"].First(z => (string)z["ticketCode"] == "1102");
                var polygon = zone["polygon"];
                // Coordinates are longitude first. The lower edge rises from 59.3164 at both sides
                // to 59.3171 in the middle, so 1102's bounding box covers a strip of 1304 that its
                // shape does not. At 18.0716 the slanted edge lies near 59.31673, just above the
                // tapped 59.3167.
                zone["polygon"] = JArray.Parse("[[[18.0708, 59.3164], [18.0725, 59.3171], [18.0742, 59.3164], [18.0742, 59.318], [18.0708, 59.318], [18.0708, 59.3164]]]");
                try
                {
                    phone.Do("tap " + ZoneButton(phone));
                    phone.WaitFor("[Karta]");
                    phone.Tap("[Karta]");
                    phone.WaitFor("• nål");
                    // Three metres inside 1304.
                    Assert.Contains("[Välj zon 1304, Södermalm, Götgatan]", phone.Do("map 59.3167 18.0716"));
                    Assert.Empty(phone.Crashes);
                }
                finally
                {
                    zone["polygon"] = polygon;
                }
            }
        }

        [Fact]
        public void ZoneWithoutALongestTimeIsKeptOverARestart()
        {
            string folder;
            var phone = Phones.Registered("706000113");
            // Setting maxReserveMinutes to 0 leaves zone 1405 without a longest time. The old
            // value is restored in finally so later phones see the original seed.
            var zone = (JObject)Phone.Server.Seed["parkingZones"].First(z => (string)z["ticketCode"] == "1405");
            var max = zone["maxReserveMinutes"];
            zone["maxReserveMinutes"] = 0;
            try
            {
                using (phone)
                {
                    // The folder named by PHONE_DATA_DIR is handed to a second Phone after the
                    // first is disposed, so the zone must come back from what was stored there.
                    folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                    PickZone(phone, "1405");
                    phone.WaitFor("Kungsholmen, Fleminggatan");
                }
                using (var again = new Phone(folder))
                {
                    var screen = again.WaitFor("Kungsholmen, Fleminggatan");
                    Assert.Contains("[1405]", screen);
                    Assert.Contains("Stopptiden kan inte ändras för den här parkeringen.", screen);
                    Assert.Empty(again.Crashes);
                }
            }
            finally
            {
                zone["maxReserveMinutes"] = max;
            }
        }

        [Fact]
        public void ZoneInfoShowsCompanyZoneNameAndPrice()
        {
            using (var phone = Phones.Registered("706000104"))
            {
                // The alert lists the company, zone code, name and the zone's full tariff text,
                // including the service fee and the longest time.
                PickZone(phone, "2602");
                var alert = phone.Tap("[Zoninformation]");
                Assert.Contains("== Alert: Zoninformation\nCitygarage AB\nZonnummer: 2602\nNamn: Hötorgsgaraget\n"
                    + "Pris och regler: 40 kr/tim, högst 350 kr/dygn. Serviceavgift 3 kr. Längsta tid 3 dygn.", alert);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void SliderAndTimePopupSetEndTimeAndEstimatedPrice()
        {
            using (var phone = Phones.Registered("706000105"))
            {
                // 1102's default estimate of 90 SEK is two hours at 45 kr/tim.
                PickZone(phone, "1102");
                Assert.Contains("Beräknat pris: 90 SEK", phone.Screen);

                // The end time is now plus an hour. The minute may tick over between reading the
                // clock and the app computing it, so the times taken before and after the slide
                // are both accepted.
                var before = DateTime.Now;
                phone.Do("slide " + phone.Line("reglage") + " 1");
                var screen = phone.WaitFor("Beräknat pris: 45 SEK");
                Assert.Contains("1 tim", screen);
                Assert.Contains(EndTime(screen), new[] { before.AddMinutes(60).ToString("HH:mm"), DateTime.Now.AddMinutes(60).ToString("HH:mm") });

                // The clock popup has three pickers, set by their row offsets: the first takes
                // days, the second hours, the third minutes. 3 h 15 min at 45 kr/tim gives 3.25 ×
                // 45 = 146.25 SEK, and the slider moves to step 5.
                phone.Tap("[clock.png]");
                phone.Do("pick " + phone.Line("väljare") + " 0");
                phone.Do("pick " + (phone.Line("väljare") + 1) + " 3");
                phone.Do("pick " + (phone.Line("väljare") + 2) + " 15");
                screen = phone.Tap("[OK]");
                Assert.Contains("3 tim 15 min", screen);
                Assert.Contains("Beräknat pris: 146,25 SEK", screen);
                Assert.Contains("reglage 5 (0-47)", screen);

                // The last day entry is the zone's whole maximum: a day, at most 400 kr.
                phone.Tap("[clock.png]");
                phone.Do("pick " + phone.Line("väljare") + " 1");
                screen = phone.Tap("[OK]");
                Assert.Contains("1 dag", screen);
                Assert.Contains("Beräknat pris: 400 SEK", screen);

                // Less than half an hour is raised to 30 minutes.
                phone.Tap("[clock.png]");
                phone.Do("pick " + phone.Line("väljare") + " 0");
                phone.Do("pick " + (phone.Line("väljare") + 1) + " 0");
                phone.Do("pick " + (phone.Line("väljare") + 2) + " 10");
                screen = phone.Tap("[OK]");
                // 30 minutes at 45 kr/tim is 22.5 SEK.
                Assert.Contains("30 min", screen);
                Assert.Contains("Beräknat pris: 22,5 SEK", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ZoneRulesRefuseDisallowedParkings()
        {
            using (var phone = Phones.Registered("706000106"))
            {
                // Zone 3701 estimates 0 SEK, yet the purchase is refused by its rule after
                // confirmation. Dismissing the alert leaves the start button on screen.
                AddPlate(phone, "RUL606");
                PickZone(phone, "3701");
                Assert.Contains("Beräknat pris: 0 SEK", phone.Screen);
                phone.Tap("[Starta parkering]");
                Assert.Contains("Köp i appen är stängt under evenemang.", phone.Tap("[Starta parkering]"));
                phone.Do("answer 1");
                Assert.Contains("[Starta parkering]", phone.Screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void StartParkingAfterConfirmationAndASecondStartOfThePlateIsRefused()
        {
            using (var phone = Phones.Registered("701234567"))
            {
                AddPlate(phone, "HKT601");
                PickZone(phone, "1304");
                // The first start tap opens a summary with plate, zone, duration and price: two
                // hours at 1304's 30 kr/tim is 60 SEK.
                var popup = phone.Tap("[Starta parkering]");
                Assert.Contains("== StartParkingInfoPopup", popup);
                Assert.Matches(@"HKT601\n.*Zon\n.*1304, Södermalm, Götgatan\n.*Parkeringstid\n.*2 tim\n.*Beräknat pris:\n.*60 SEK", popup);
                string screen = null;
                int logged;
                // The app log list is read under a lock on itself. Its count before the start lets
                // the later check skip older lines.
                lock (Android.Util.Log.Lines)
                {
                    logged = Android.Util.Log.Lines.Count;
                }
                // ServerLog wraps the confirming tap so the server's ticket line and delivery
                // report can be matched.
                var log = ServerLog(() => screen = phone.Tap("[Starta parkering]"));
                // The ticket is sent with the phone's position.
                Assert.Matches(@"ticket \d+ for HKT601 in 1304, sent from 59\.3293,18\.0686", log);
                Assert.Contains("-> APP_DELIVERY_REPORT_RESPONSE", log);
                Assert.Contains("[Stoppa parkering]", screen);
                Assert.Contains("Beräknat pris: 60,00 SEK", screen);
                // 119 or 120 minutes from now are both accepted, because the start may fall in the
                // minute before the clock is read here.
                Assert.Contains(EndTime(screen), new[] { DateTime.Now.AddMinutes(119).ToString("HH:mm"), DateTime.Now.AddMinutes(120).ToString("HH:mm") });
                lock (Android.Util.Log.Lines)
                {
                    Assert.Contains(Android.Util.Log.Lines.Skip(logged), l => l.Contains("Du har en pågående parkering."));
                }

                // A new parking from the sessions list, for the same plate.
                phone.Tap("[bild]");
                phone.Tap("[Ny parkering]");
                phone.Do("tap " + PlateButton(phone));
                phone.Tap("• HKT601");
                phone.Tap("[Starta parkering]");
                Assert.Contains("Det finns redan en pågående parkering för HKT601.", phone.Tap("[Starta parkering]"));
                Assert.Contains("[Stoppa parkering]", phone.Do("answer 1"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void CompanyUserStartsWithAnAccountAndItsNote()
        {
            using (var phone = Phones.Registered("709876543"))
            {
                // Without the confirmation of the Settings switch.
                phone.Tap("[slideout_black.png]");
                phone.Tap("Inställningar");
                // The switch is the control on the row after its label, and "back" returns to the
                // start tab.
                phone.Do("toggle " + (phone.Line("Fråga efter registreringsnummer vid start") + 1));
                phone.Do("back");
                AddPlate(phone, "BYG601");
                PickZone(phone, "2602");
                // 123 SEK is 120 in parking charges at 40 kr/tim plus the 3 kr service fee.
                Assert.Contains("Beräknat pris: 123 SEK (varav 3,00 SEK i serviceavgift)", phone.Screen);

                // With the confirmation switched off, one start tap goes straight to the account
                // choice: two company accounts and a private option.
                var accounts = phone.Tap("[Starta parkering]");
                Assert.Contains("== SelectCompanyAccountPopupPage", accounts);
                Assert.Matches(@"\[Bygg AB Projekt\]\n.*\[Bygg AB Service\]\n.*\[Privat\]", accounts);
                Assert.Contains("== AddNoteOnPurchasePage", phone.Tap("[Bygg AB Projekt]"));
                // A required note that is missing keeps the note page open.
                var notePage = phone.Tap("[Starta parkering]");
                Assert.Contains("== AddNoteOnPurchasePage", notePage);
                Assert.Contains("<> Note Required", notePage);
                // Text typed into the required note field lets the start go through, charged to
                // the chosen account.
                phone.Do("type " + phone.Line("Note Required") + " Projekt 42");
                var screen = phone.Tap("[Starta parkering]");
                Assert.Contains("Betalas av: Bygg AB Projekt", screen);
                Assert.Contains("[Stoppa parkering]", screen);
                // The parking is stopped and its result closed so the next start begins from an
                // idle start tab.
                phone.Tap("[Stoppa parkering]");
                phone.Tap("[Stäng]");

                // An optional note may be left out.
                phone.Tap("[Starta parkering]");
                phone.Tap("[Bygg AB Service]");
                screen = phone.Tap("[Starta parkering]");
                Assert.Contains("Betalas av: Bygg AB Service", screen);
                phone.Tap("[Stoppa parkering]");
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void StartNeedsAPlateAZoneAndAPaymentMethod()
        {
            using (var phone = Phones.Registered("706000108"))
            {
                // The checks run in order: plate first, then zone, then, after the confirmation,
                // the payment method, whose alert leads to the payment screen.
                Assert.Contains("== Alert: Registreringsnummer saknas", phone.Tap("[Starta parkering]"));
                phone.Do("answer 1");
                AddPlate(phone, "PAY608");
                Assert.Contains("== Alert: Ogiltig zon\nVälj en giltig zon.", phone.Tap("[Starta parkering]"));
                phone.Do("answer 1");

                PickZone(phone, "1101");
                phone.Tap("[Starta parkering]");
                Assert.Contains("== Alert: Betalsätt", phone.Tap("[Starta parkering]"));
                Assert.Contains("== PaymentInfoScreen", phone.Tap("[Välj nu]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void AppLinkOpensTheStartTabWithTheZone()
        {
            using (var phone = Phones.Registered("706000109"))
            {
                // An app link with screen=start and a zoneid opens the start tab with that zone
                // set. WaitFor holds until the zone's estimate appears.
                phone.Do("link https://zalrero.se/?screen=start&zoneid=1203");
                var screen = phone.WaitFor("Beräknat pris: 72 SEK");
                Assert.Contains("[flik*] Parkera", screen);
                Assert.Contains("[1203]", screen);
                Assert.Contains("Östermalm, Karlavägen", screen);

                // A zone id missing from the seed gives the no-zone alert instead.
                phone.Do("link https://zalrero.se/?screen=start&zoneid=9999");
                Assert.Contains("== Alert: Ingen zon vald", phone.WaitFor("== Alert"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void FirstStartSchedulesTheThreeRemindersUnderIdsOfTheirOwn()
        {
            // The log position is taken before the phone is created, so the reminders scheduled at
            // its first start are counted.
            var log = Phones.LogCount();
            using (var phone = Phones.Registered("706000110"))
            {
                // A week, two weeks and a month on: none replaces another.
                string[] ids = null;
                // Empty commands let the app run. The loop polls up to 25 times until three
                // reminder lines are found, capturing the id each was scheduled under.
                for (var i = 0; i < 25 && (ids == null || ids.Length < 3); i++)
                {
                    phone.Do("");
                    ids = Phones.LogSince(log).Select(l => Regex.Match(l, @"notification scheduled (\d+) at .*: Påminnelse \|")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
                }
                Assert.Equal(3, ids.Length);
                // Distinct ids mean no reminder overwrites another.
                Assert.Equal(3, ids.Distinct().Count());
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void LongTermZoneListsOfTheCityCompaniesHoldTheirOpenZonesAndThePermit()
        {
            var phone = Phones.Registered("706000111");
            // Each city company with an open zone (1), a permit zone (2) and a zone that needs the
            // permit (3), in the divisions its list is put together from.
            var seed = (JArray)Phone.Server.Seed["longTermOfferings"];
            // The three templates are taken by code: index 0 is the open zone, 1 the permit, 2 the
            // zone that needs the permit.
            var from = new[] { "N100", "B1", "BP30" }.Select(code => seed.First(o => (string)o["ticketCode"] == code)).ToArray();
            // Each city row holds the name, the code prefix, the division of the open zone and the
            // division of the other two. For Linköping the clones become L1 under DUK and L2 and
            // L3 under LIN; Lund uses LKP for all three.
            var cities = new[] { new[] { "Linköping", "L", "DUK", "LIN" }, new[] { "Huddinge", "H", "HUG", "HUS" }, new[] { "Lund", "U", "LKP", "LKP" } };
            var added = cities.SelectMany(c => from.Select((o, i) =>
            {
                var offering = (JObject)o.DeepClone();
                offering["ticketCode"] = c[1] + (i + 1);
                offering["companyDivisionCode"] = i == 0 ? c[2] : c[3];
                offering["companyDivisionDescription"] = c[0];
                return offering;
            })).ToList();
            // The clones go into the shared seed before the long-term screen is opened, and in
            // finally each is removed from its array.
            added.ForEach(seed.Add);
            try
            {
                using (phone)
                {
                    phone.Tap("] Långtid");
                    phone.WaitFor("== LongTermParkingAddNewScreen");
                    // The zone chooser is the row after its label; its list groups the companies
                    // by city name.
                    phone.Do("tap " + (phone.Line("Välj zon") + 1));
                    foreach (var c in cities)
                    {
                        phone.WaitFor("• " + c[0]);
                        var list = phone.Tap("• " + c[0]);
                        // A city's list shows its open zone and the permit entry, but hides the
                        // permit zone and the zone that needs the permit.
                        Assert.Contains("• " + c[1] + "1 - ", list);
                        Assert.Contains("• Tillstånd - ", list);
                        Assert.DoesNotContain("• " + c[1] + "2 - ", list);
                        Assert.DoesNotContain("• " + c[1] + "3 - ", list);
                        if (c[0] == "Linköping")
                        {
                            // The search keeps to the same divisions.
                            Assert.Contains("• L1 - ", phone.Do("type " + phone.Line("Sök") + " stations"));
                        }
                        phone.Tap("[<]");
                    }
                    Assert.Empty(phone.Crashes);
                }
            }
            finally
            {
                added.ForEach(o => o.Remove());
            }
        }

        // The plate and zone buttons follow the menu button and the header's empty button, which
        // gives way to the activity indicator while a request is under way.
        internal static int PlateButton(Phone phone)
        {
            // If the row after the menu is an empty button, it is skipped. With the menu on row 4
            // the check looks for "\n  5. []\n" and returns 6 when it is found, 5 otherwise.
            var menu = phone.Line("[slideout_black.png]");
            return phone.Screen.Contains("\n" + (menu + 1).ToString().PadLeft(3) + ". []\n") ? menu + 2 : menu + 1;
        }

        internal static int ZoneButton(Phone phone)
        {
            // The zone button is always the row right after the plate button.
            return PlateButton(phone) + 1;
        }

        internal static string SavePlate(Phone phone, string plate)
        {
            // The plate field is the row after its label. The screen returned by the save tap
            // carries either the alert or the updated plate button.
            phone.Do("type " + (phone.Line("Registreringsnummer") + 1) + " " + plate);
            return phone.Tap("[Spara]");
        }

        internal static void AddPlate(Phone phone, string plate)
        {
            phone.Do("tap " + PlateButton(phone));
            // With no plates saved the popup is already open, so "+" is tapped only when the popup
            // is absent.
            if (!phone.Screen.Contains("== NewCarPopupPage"))
            {
                phone.Tap("[+]");
            }
            SavePlate(phone, plate);
        }

        // Picks the zone from the list, found by its code.
        internal static void PickZone(Phone phone, string code)
        {
            phone.Do("tap " + ZoneButton(phone));
            // The search box only exists once the list has loaded. Searching by code narrows the
            // list so the zone's row can be tapped by its text.
            phone.WaitFor("Närmaste zoner");
            phone.Do("type " + phone.Line("Sök") + " " + code);
            phone.Tap("• " + code);
        }

        internal static string EndTime(string screen)
        {
            // When no end time is shown the match fails and its group value is the empty string.
            return Regex.Match(screen, @"Sluttid: (\d\d:\d\d)").Groups[1].Value;
        }

        // What the in-process server logged while the action ran.
        internal static string ServerLog(Action action)
        {
            // The console is restored in finally so that a failing action leaves no later output
            // captured. The synchronized wrapper serializes writes that come from other threads.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
