using System;
using System.Linq;
using System.Threading;
using DorneNor.Device;
using DorneNor.Shared;
using Newtonsoft.Json.Linq;
using Xunit;
using static DorneNor.Tests.Phones;

namespace DorneNor.Tests
{
    // A started short-term parking: the running parking on the start tab, change of its stop time,
    // stop and receipt, the sessions list, its end while the app runs, a reopened app and the
    // notifications. Each test has a customer of its own who pays by card. Where a parking has to
    // be older than the test, the test moves its times back in the server's sessions
    // (Seed["parkingSessions"]), as if it had been started that much earlier, and the app learns
    // it when the start tab appears again (a tap on another tab and back).
    public class RunningParkingTests
    {
        [Fact]
        public void RunningParkingShowsItsTimerStopButtonAndActiveTicket()
        {
            using (var phone = Parker("707000101"))
            {
                // Zone 2602 presets 3 hours: 120 SEK at 40 SEK an hour plus the 3 SEK fee gives
                // the estimate of 123.
                var screen = Start(phone, "RUN701", "2602");
                Assert.Contains("[Stoppa parkering]", screen);
                Assert.Contains("Beräknat pris: 123,00 SEK (varav 3,00 SEK i serviceavgift)", screen);
                // The timer counts up from the start. Asserting on WaitFor's result makes a
                // timeout fail here instead of passing silently.
                Assert.Contains("00:00:03", phone.WaitFor("00:00:03"));

                // Read after the start, so the record holds the times the popup shows. Local
                // formats them to the minute, as the popup does.
                var s = Session("RUN701");
                var popup = phone.Tap("[Aktiv biljett]");
                // Each ".*" absorbs a line's indentation. The VAT is the share included in the
                // whole price, fee included: 123,00 × 25/125 = 24,60.
                Assert.Matches("== OngoingParkingTicketPopup\n.*Aktiv biljett\n.*Parkeringsoperatör:\n.*Citygarage AB\n.*Från\n.*" + Local(s["validFrom"])
                    + "\n.*Till\n.*" + Local(s["validUntil"]) + "\n.*Parkeringstid\n.*3h\n.*Zon\n.*2602, Hötorgsgaraget\n.*Pris\n.*123,00 SEK\n"
                    + ".*Varav moms\n.*24,60 SEK\n.*Varav serviceavgift\n.*3,00 SEK\n.*Biljett-id\n.*" + s["mCodeNumber"] + "\n.*Konto:\n.*Privat\n.*Reg.nr\n.*RUN701\n", popup);
                Assert.Contains("[Stoppa parkering]", phone.Tap("[Stäng]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ChangeOfStopTimeSavesTheNewEndAndPriceRefusesAPastTimeAndCancelKeepsTheOld()
        {
            using (var phone = Parker("707000102"))
            {
                Start(phone, "CHG702", "1100");
                // validFrom is Unix milliseconds; 4 × 3,600,000 ms gives the end four hours after
                // the start.
                var from = (long)Session("CHG702")["validFrom"];
                var end = from + 4 * 3600000L;
                phone.Tap("[Ändra stopptid");
                // Slider position n stands for (n + 1) × 30 minutes: 7 gives 240 minutes, and at
                // 55 SEK an hour that is 220 SEK.
                phone.Do("slide " + ChangeSlider(phone) + " 7");
                Assert.Contains("4 tim", phone.WaitFor("Beräknat pris: 220 SEK"));
                // The log count is taken before Spara, so LogSince only sees the rescheduling that
                // the save causes.
                var log = LogCount();
                var screen = "";
                var server = ParkingTests.ServerLog(() => screen = phone.Tap("[Spara]"));
                Assert.Contains("<- UPDATE_STOP_TIME_REQUEST", server);
                Assert.Contains("Sluttid: " + Local(end, "HH:mm"), screen);
                Assert.Contains("Beräknat pris: 220,00 SEK", screen);
                // The (.*\n){3} group skips the Zon, zone and Pris lines between the duration and
                // the price.
                Assert.Matches("Till\n.*" + Local(end) + "\n.*Parkeringstid\n.*4h\n(.*\n){3}.*220,00 SEK", phone.Tap("[Aktiv biljett]"));
                phone.Tap("[Stäng]");
                // The reminder and the ended-session notice move to the new end.
                Assert.Contains("I/Notification: notification scheduled 909092 at " + Local(end, "yyyy-MM-dd HH:mm:ss") + ": Parkeringspåminnelse | Din parkering har avslutats.", LogSince(log));

                phone.Tap("[Ändra stopptid");
                // Position 1 is one hour, 55 SEK. Closing the dialog without Spara must leave the
                // saved four-hour end and the 220 price.
                phone.Do("slide " + ChangeSlider(phone) + " 1");
                phone.WaitFor("Beräknat pris: 55 SEK");
                screen = phone.Tap("[Stäng]");
                Assert.Contains("Sluttid: " + Local(end, "HH:mm"), screen);
                Assert.Contains("Beräknat pris: 220,00 SEK", screen);
                Assert.DoesNotContain("[Spara]", screen);

                // Started 29 min 53 s ago, the shortest stop time, 30 minutes, is past 7 s later.
                var ago = (long)TimeSpan.FromSeconds(29 * 60 + 53).TotalMilliseconds;
                // After the shift validFrom is from − (from − (Now − ago)) = Now − ago, 29 min 53
                // s before now; validUntil moves by the same amount.
                StartedEarlier("CHG702", from - (Now() - ago));
                Refresh(phone);
                phone.Tap("[Ändra stopptid");
                phone.Do("slide " + ChangeSlider(phone) + " 0");
                // Sleeps until 0.7 s after validFrom + 30 min (1,800,000 ms), so the 30-minute end
                // chosen at position 0 is already past when Spara is tapped. Math.Max keeps the
                // sleep at zero if that moment has already gone.
                Thread.Sleep((int)Math.Max(0, (long)Session("CHG702")["validFrom"] + 1800000 - Now() + 700));
                Assert.Contains("== Alert: Fel\nOgiltigt val.", phone.Tap("[Spara]"));
                // Dismissing the alert leaves the stop time at the server's unchanged validUntil.
                screen = phone.Do("answer 1");
                Assert.Contains("Sluttid: " + Local(Session("CHG702")["validUntil"], "HH:mm"), screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void StopShowsTheReceiptOfTheTimeParkedAndAfterGoodParkingsTheReviewOffersTheStore()
        {
            using (var phone = Parker("707000103"))
            {
                // The app was installed eleven days ago and has had four good parkings.
                Settings.ReviewCounterStartedApp = DateTime.Now.AddDays(-11).Ticks;
                // Settings is static app state, so these counters carry over to later steps of
                // this test.
                Settings.ReviewCounterSuccess = 4;
                Start(phone, "STP703", "2602");
                var screen = "";
                // The stop sends a ticket request and gets a delivery report back, both seen in
                // the captured server traffic.
                var server = ParkingTests.ServerLog(() => screen = phone.Tap("[Stoppa parkering]"));
                Assert.Contains("<- APP_TICKET_REQUEST", server);
                Assert.Contains("-> APP_DELIVERY_REPORT_RESPONSE", server);
                // Bought for 3 hours, stopped within the first minute: 40 kr/tim and the 3 kr fee.
                var s = Session("STP703");
                // One minute at 40 SEK an hour is 0,67 SEK; with the 3,00 fee that makes 3,67, of
                // which VAT is 3,67 × 25/125 = 0,73.
                Assert.Matches("== ReceiptView\n(.*\n){3}.*Din parkering har avslutats.\n.*Zon\n.*2602, Hötorgsgaraget\n.*Reg.nr\n.*STP703\n.*Från\n.*" + Local(s["validFrom"])
                    + "\n.*Till\n.*" + Local(s["validUntil"]) + "\n.*Pris\n.*3,67 SEK\n.*Varav moms\n.*0,73 SEK\n.*Varav serviceavgift\n.*3,00 SEK\n.*Biljett-id\n.*" + s["mCodeNumber"] + "\n", screen);

                // With the counters set above, closing the receipt brings up the review question.
                Assert.Contains("== ReviewPopup\n  1. Gillar du appen?", phone.Tap("[Stäng]"));
                Assert.Contains("[Starta parkering]", phone.Tap("[Inte nu]"));
                // Asked again ten days later.
                Assert.DoesNotContain("ReviewPopup", StartAndStop(phone));
                // Moving the start counter back eleven days again is what lets the popup return.
                Settings.ReviewCounterStartedApp = DateTime.Now.AddDays(-11).Ticks;
                Assert.Contains("== ReviewPopup", StartAndStop(phone));
                var log = LogCount();
                phone.Tap("[Betygsätt]");
                // Betygsätt leads to a StoreReview log line for the app's store page, not to a
                // real store.
                Assert.Contains("I/StoreReview: store page se.zalrero.parking", LogSince(log));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void SessionsListShowsStopsAndPreparesParkings()
        {
            using (var phone = Parker("707000104"))
            {
                Start(phone, "LST704", "1100");
                // [bild] opens the list of ongoing parkings, and [Ny parkering] opens a start tab
                // for another one.
                phone.Tap("[bild]");
                phone.Tap("[Ny parkering]");
                // The "[2]" on the started screen counts the two running parkings.
                Assert.Contains("[2]", Start(phone, "LST714", "2602"));
                // The started parking's price estimate comes from a timer two seconds later; it is let
                // in before another parking is shown, as a user's taps would.
                Thread.Sleep(2500);
                var first = Session("LST704");

                var list = ParkingTests.ServerLog(() => phone.Tap("[bild]"));
                Assert.Contains("<- APP_ONGOING_SESSIONS_REQUEST", list);
                // The list shows both parkings in the order they were started, each with its zone,
                // plate and stop button.
                Assert.Matches("== OngoingSessionsScreen\n(.*\n){5}.*Pågående parkeringar\n.*1100\n.*Riksgatan\n.*\\[Visa\\]\n.*\n.*LST704\n(.*\n){5}.*\\[Stoppa parkering\\]\n"
                    + ".*2602\n.*Hötorgsgaraget\n.*\\[Visa\\]\n.*\n.*LST714\n(.*\n){5}.*\\[Stoppa parkering\\]\n.*\\[Ny parkering\\]", phone.Screen);
                var screen = phone.Tap("[Visa]");
                Assert.Contains("[LST704]", screen);
                // Visa opens LST704's own parking with its own stop time, even though LST714 was
                // started later.
                Assert.Contains("Sluttid: " + Local(first["validUntil"], "HH:mm"), screen);
                // The active ticket is the one shown, not the last one started.
                Assert.Matches("Pris\n.*110,00 SEK\n.*Varav moms\n.*22,00 SEK\n.*Biljett-id\n.*" + first["mCodeNumber"] + "\n", phone.Tap("[Aktiv biljett]"));
                phone.Tap("[Stäng]");

                phone.Tap("[bild]");
                // The row four below LST714's plate asks about stopping that parking, and "answer
                // 2" confirms it.
                Assert.Contains("Vill du stoppa parkeringen för LST714", phone.Do("tap " + (phone.Line("LST714") + 4)));
                screen = phone.Do("answer 2");
                Assert.Contains("== ReceiptView", screen);
                Assert.Contains("LST714", screen);
                screen = phone.Tap("[Stäng]");
                // After closing the receipt the remaining parking, LST704, is shown and the
                // counter drops to one.
                Assert.Contains("[LST704]", screen);
                Assert.Contains("[1]", screen);
                Assert.Contains("[Stoppa parkering]", screen);

                phone.Tap("[bild]");
                screen = phone.Tap("[Ny parkering]");
                // A new parking starts with no plate chosen ("[...]") while LST704 keeps running.
                Assert.Contains("[...]", screen);
                Assert.Contains("[Starta parkering]", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ParkingThatReachesItsEndWhileTheAppRunsStopsWithTheReceiptOfTheEndedTicket()
        {
            using (var phone = Parker("707000105"))
            {
                Start(phone, "END705", "1100");
                // Bought for two hours and started almost two hours ago: it ends in 6 s.
                var s = Session("END705");
                // After the shift validUntil is validUntil − (validUntil − Now − 6000) = Now +
                // 6000, so the two-hour parking has 6 s left.
                StartedEarlier("END705", (long)s["validUntil"] - Now() - 6000);
                Refresh(phone);
                // A two-hour parking with 6 s left reads 01:59:54 and up, once Refresh has made
                // the app read the shifted times.
                Assert.Contains("01:59:5", phone.WaitFor("01:59:5", 3000));
                var screen = "";
                // The app only shows the receipt after asking the server about the ended session,
                // so up to 10 s are allowed.
                var server = ParkingTests.ServerLog(() => screen = phone.WaitFor("== ReceiptView", 10000));
                Assert.Contains("<- APP_ONGOING_SESSION_INFO_REQUEST", server);
                // The ended ticket is charged for its full two hours, 110,00 SEK, not for the time
                // since the app saw it.
                Assert.Matches("Från\n.*" + Local(s["validFrom"]) + "\n.*Till\n.*" + Local(s["validUntil"]) + "\n.*Pris\n.*110,00 SEK\n.*Varav moms\n.*22,00 SEK\n.*Biljett-id\n.*" + s["mCodeNumber"] + "\n", screen);
                Assert.Contains("[Starta parkering]", phone.Tap("[Stäng]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ReopenedAppShowsTheRunningParkingAgain()
        {
            string folder;
            using (var phone = Parker("707000106"))
            {
                // The first phone's data folder is kept, so the next Phone starts from the same
                // registration and stored state.
                folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                Start(phone, "REO706", "1203");
            }
            var s = Session("REO706");
            Phone reopened = null;
            // The app's startup requests run inside the constructor, so it is wrapped to capture
            // them.
            var server = ParkingTests.ServerLog(() => reopened = new Phone(folder));
            using (reopened)
            {
                var screen = reopened.WaitFor("Sluttid");
                Assert.Contains("<- APP_ONGOING_SESSIONS_REQUEST", server);
                Assert.Contains("<- APP_ONGOING_SESSION_INFO_REQUEST", server);
                // The timer shows under a minute because the parking was started just before the
                // app was closed.
                Assert.Matches(@"\[REO706\]\n.*\[1203\]\n.*Östermalm, Karlavägen\n(.*\n){3}.*00:00:\d\d\n.*Sluttid: " + Local(s["validUntil"], "HH:mm"), screen);
                Assert.Contains("[Stoppa parkering]", screen);
                Assert.Matches("Biljett-id\n.*" + s["mCodeNumber"] + "\n", reopened.Tap("[Aktiv biljett]"));
                Assert.Empty(reopened.Crashes);
            }
            // Ended while the app was closed: the start tab has the zone's own range again.
            StartedEarlier("REO706", (long)s["validUntil"] - Now() + 60000);
            using (var again = new Phone(folder))
            {
                // Zone 1203 is back with its own slider range 0–47 and its 72 SEK estimate, not
                // with the ended parking's values.
                Assert.Contains("reglage 3 (0-47)", again.WaitFor("Beräknat pris: 72 SEK"));
            }
        }

        [Fact]
        public void StartSchedulesTheNotificationsAndStopCancelsThem()
        {
            using (var phone = Parker("707000107"))
            {
                phone.Tap("[slideout_black.png]");
                phone.Tap("Inställningar");
                // Setting the reminder slider to 20 gives a reminder 20 minutes before the end, as
                // asserted below.
                phone.Do("slide " + phone.Line("reglage") + " 20");
                phone.Do("back");
                var log = LogCount();
                Start(phone, "NOT707", "1100");
                var until = Session("NOT707")["validUntil"];
                var lines = LogSince(log);
                // The ids in these log lines are 909090 for the reminder, 909092 for the ended
                // notice and 909093 for the ongoing parking.
                Assert.Contains("I/Notification: notification scheduled 909090 at " + Local((long)until - 20 * 60000, "yyyy-MM-dd HH:mm:ss") + ": Parkeringspåminnelse | Din parkering går ut om 20 minuter.", lines);
                Assert.Contains("I/Notification: notification scheduled 909092 at " + Local(until, "yyyy-MM-dd HH:mm:ss") + ": Parkeringspåminnelse | Din parkering har avslutats.", lines);
                Assert.Contains(lines, l => l.StartsWith("I/Notification: notification scheduled 909093 at ") && l.EndsWith(": Parkering aktiv | Du har en pågående parkering."));
                // The ongoing one shows after 5 s.
                for (var i = 0; i < 40 && !LogSince(log).Contains("I/Notification: notification shown: Parkering aktiv | Du har en pågående parkering."); i++)
                {
                    Thread.Sleep(200);
                }
                Assert.Contains("I/Notification: notification shown: Parkering aktiv | Du har en pågående parkering.", LogSince(log));

                log = LogCount();
                phone.Tap("[Stoppa parkering]");
                lines = LogSince(log);
                // Stopping cancels all three ids, not just the ones still pending.
                Assert.Contains("I/Notification: notification cancelled 909090", lines);
                Assert.Contains("I/Notification: notification cancelled 909092", lines);
                Assert.Contains("I/Notification: notification cancelled 909093", lines);
                phone.Tap("[Stäng]");

                // Switched off in Settings, there is no ongoing one.
                phone.Tap("[slideout_black.png]");
                phone.Tap("Inställningar");
                // The switch is the line below the "Visa notis" label.
                phone.Do("toggle " + (phone.Line("Visa notis") + 1));
                phone.Do("back");
                log = LogCount();
                // The two taps start a parking with the plate and zone still on the start tab: the
                // first opens the confirmation, the second starts it.
                phone.Tap("[Starta parkering]");
                phone.Tap("[Starta parkering]");
                Assert.Contains("I/Notification: notification scheduled 909092", string.Join("\n", LogSince(log)));
                Assert.DoesNotContain("909093", string.Join("\n", LogSince(log)));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void RefusedChangeOfStopTimeKeepsTheParkingRunning()
        {
            using (var phone = Parker("707000108"))
            {
                Start(phone, "REF708", "1106");
                var until = Session("REF708")["validUntil"];
                // Zone 1106 lets no stop time change; the app offers it all the same.
                phone.Tap("[Ändra stopptid");
                // The server refuses the change, and the app answers with its generic error alert.
                Assert.Contains("Något gick fel. Försök igen.", phone.Tap("[Spara]"));
                phone.Do("answer 1");
                // Waits past the app's two-second price timer before reading the screen again with
                // an empty command.
                Thread.Sleep(2500);
                var screen = phone.Do("");
                Assert.Contains("[Stoppa parkering]", screen);
                Assert.Contains("Sluttid: " + Local(until, "HH:mm"), screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void FreeStopCancelsTheParkingAndOnlyThePaidOneIsInTheHistory()
        {
            using (var phone = Parker("707000109"))
            {
                Start(phone, "FRE709", "1304");
                // Zone 1304 does not charge a parking stopped within 10 minutes; it is cancelled
                // instead of giving a receipt.
                Assert.Contains("== Alert: Parkeringen avbröts\nParkeringen avslutades inom 10 min och är avgiftsfri.", phone.Tap("[Stoppa parkering]"));
                Assert.Contains("[Starta parkering]", phone.Do("answer 1"));
                Start(phone, "PAY709", "1100");
                phone.WaitFor("[Stoppa parkering]");
                // One minute at zone 1100's 55 SEK an hour is 55/60 = 0,9167, shown as 0,92 SEK.
                Assert.Contains("0,92 SEK", phone.Tap("[Stoppa parkering]"));
                phone.Tap("[Stäng]");

                phone.Tap("[slideout_black.png]");
                var history = phone.Tap("Historik");
                // Riksgatan is zone 1100 of the paid parking; the cancelled free one must not
                // appear in the history.
                Assert.Contains("Riksgatan", history);
                Assert.DoesNotContain("Götgatan", history);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ZoneOfALongestTimeBetweenSliderStepsIsPricedAndStartedWithinIt()
        {
            using (var phone = Parker("707000110"))
            {
                ParkingTests.AddPlate(phone, "MAX710");
                // 110 minutes at most: the top step is 90 minutes.
                ParkingTests.PickZone(phone, "2501");
                // The range 0–2 means steps of 30, 60 and 90 minutes, so the 110-minute limit
                // cannot be reached on the slider.
                Assert.Contains("reglage 1 (0-2)", phone.Screen);
                phone.Do("slide " + phone.Line("reglage") + " 2");
                // 90 minutes for 30 SEK means 20 SEK an hour.
                Assert.Contains("1 tim 30 min", phone.WaitFor("Beräknat pris: 30 SEK"));
                // The clock popup books and shows at most the zone's longest time.
                phone.Tap("[clock.png]");
                // Picks 1 hour 59 minutes in the hour and minute wheels below the "väljare" label.
                phone.Do("pick " + (phone.Line("väljare") + 1) + " 1");
                phone.Do("pick " + (phone.Line("väljare") + 2) + " 59");
                phone.Tap("[OK]");
                // The pick is cut down to 110 minutes: 110/60 × 20 = 36,666…, shown as 36,67 SEK.
                Assert.Contains("1 tim 50 min", phone.WaitFor("Beräknat pris: 36,67 SEK"));
                // The first tap shows the confirmation with the time and price; the second starts
                // the parking.
                Assert.Matches(@"Parkeringstid\n.*1 tim 50 min\n.*Beräknat pris:\n.*36,67 SEK", phone.Tap("[Starta parkering]"));
                Assert.Contains("[Stoppa parkering]", phone.Tap("[Starta parkering]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void AfterALinkOrANewParkingTheStartTabShowsTheZonesOwnTimeAndPrice()
        {
            using (var phone = Parker("707000111"))
            {
                ParkingTests.AddPlate(phone, "NEW711");
                ParkingTests.PickZone(phone, "1100");
                // Zone 1100 has slider range 0–23 and presets two hours at 110 SEK.
                Assert.Contains("reglage 3 (0-23)", phone.WaitFor("Beräknat pris: 110 SEK"));
                // A start-screen link with a zone id switches the start tab to that zone's own
                // range and estimate.
                phone.Do("link https://zalrero.se/?screen=start&zoneid=1203");
                Assert.Contains("reglage 3 (0-47)", phone.WaitFor("Beräknat pris: 72 SEK"));

                phone.Tap("[...]");
                phone.Tap("• NEW711");
                phone.Tap("[Starta parkering]");
                phone.Tap("[Starta parkering]");
                // The new parking in zone 1102 is confirmed at its own 90 SEK, not at NEW711's
                // zone price; Avbryt backs out before starting.
                phone.Tap("[bild]");
                phone.Tap("[Ny parkering]");
                ParkingTests.AddPlate(phone, "NEW712");
                ParkingTests.PickZone(phone, "1102");
                Assert.Matches(@"Beräknat pris:\n.*90 SEK", phone.Tap("[Starta parkering]"));
                phone.Tap("[Avbryt]");
                // After the cancelled start, a second link must again bring in the linked zone's
                // values, here 0–143 and 123 SEK.
                phone.Do("link https://zalrero.se/?screen=start&zoneid=2602");
                Assert.Contains("reglage 5 (0-143)", phone.WaitFor("Beräknat pris: 123 SEK"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void SavedChangeOfStopTimeWithoutAMoveKeepsTheStopTime()
        {
            using (var phone = Parker("707000112"))
            {
                // Zone 2501 presets one hour.
                Start(phone, "KEP712", "2501");
                var until = Session("KEP712")["validUntil"];
                phone.Tap("[Ändra stopptid");
                // Saving without moving the slider keeps the app's stop time and the server's
                // record unchanged.
                Assert.Contains("Sluttid: " + Local(until, "HH:mm"), phone.Tap("[Spara]"));
                Assert.Equal((long)until, (long)Session("KEP712")["validUntil"]);
                Assert.Empty(phone.Crashes);
            }
        }

        // A registered phone whose customer pays by card.
        static Phone Parker(string number)
        {
            // The server seed is edited after registration, so the customer is found by number
            // with the 46 prefix, for example 707000101 becomes 46707000101; First throws if the
            // customer is missing.
            var phone = Phones.Registered(number);
            var customer = Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46" + number);
            customer["preferredPaymentMethod"] = "Card";
            customer["maskedCardNumber"] = "**** **** **** 4242";
            return phone;
        }

        // Starts a parking of a new plate in the zone for the zone's preset time, after the
        // confirmation (a zone of 30 minutes first says that it sets the time).
        static string Start(Phone phone, string plate, string zone)
        {
            // Every call adds a new plate, so each parking has a plate of its own for Session to
            // find.
            ParkingTests.AddPlate(phone, plate);
            phone.Do("tap " + ParkingTests.ZoneButton(phone));
            phone.WaitFor("Närmaste zoner");
            phone.Do("type " + phone.Line("Sök") + " " + zone);
            phone.Tap("• " + zone);
            // Answers each automatic-stop-time alert in turn until none is left on the screen.
            while (phone.Screen.Contains("== Alert: Automatisk stopptid"))
            {
                phone.Do("answer 1");
            }
            // The first tap opens the confirmation, and the second one starts the parking.
            phone.Tap("[Starta parkering]");
            return phone.Tap("[Starta parkering]");
        }

        // Starts a parking of the plate and zone shown, stops it and closes the receipt.
        static string StartAndStop(Phone phone)
        {
            phone.Tap("[Starta parkering]");
            phone.Tap("[Starta parkering]");
            phone.Tap("[Stoppa parkering]");
            return phone.Tap("[Stäng]");
        }

        // The slider of the change of stop time, after the locked one that shows the time used.
        static int ChangeSlider(Phone phone)
        {
            return phone.Line("reglage") + 1;
        }

        // The app reads the parking again when the start tab appears.
        static string Refresh(Phone phone)
        {
            phone.Tap("[flik] Långtid");
            return phone.Tap("[flik] Parkera");
        }

        // The server's last parking of the plate.
        static JObject Session(string plate)
        {
            // Last picks the newest record when a plate has more than one; it throws if the plate
            // has none.
            return (JObject)Phone.Server.Seed["parkingSessions"].Last(s => (string)s["registrationNumber"] == plate);
        }

        /// <summary>
        /// Moves both times back by the same amount, so the bought duration stays the same; a
        /// negative amount moves them forward.
        /// </summary>
        static void StartedEarlier(string plate, long milliseconds)
        {
            var s = Session(plate);
            s["validFrom"] = (long)s["validFrom"] - milliseconds;
            s["validUntil"] = (long)s["validUntil"] - milliseconds;
        }

        static long Now()
        {
            // Unix milliseconds in UTC, on the same scale as the seed's times.
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        static string Local(JToken milliseconds, string format = "yyyy-MM-dd HH:mm")
        {
            // Converts the Unix milliseconds to this machine's local time, which the app shows.
            // The default format stops at minutes.
            return DateTimeOffset.FromUnixTimeMilliseconds((long)milliseconds).LocalDateTime.ToString(format);
        }
    }
}
