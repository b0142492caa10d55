/*
 * Drives the app on a simulated phone and judges each account screen in three ways: by the text a
 * tap or command returns, by the backend's Seed data after a save, and by the phone's log lines
 * written after a LogCount mark. Menu, Pick and Type wrap the phone's command strings. Pick and
 * Type find a control by the line on which its label text appears, so they depend on the current
 * screen layout. Each test registers a different number, and customer records are looked up in
 * Seed by that number with 46 in front, so "701000102" is found as "46701000102".
 */
using System;
using System.Linq;
using DorneNor.Device;
using DorneNor.Shared;
using Newtonsoft.Json.Linq;
using Xunit;
using static DorneNor.Tests.Phones;

namespace DorneNor.Tests
{
    // The side menu's screens (payment, history, settings, support), the invoice suggestion after
    // registration and push messages, against the replacement backend.
    public class AccountScreenTests
    {
        /// <summary>
        /// Each menu item needs the slide-out menu opened first, by tapping its icon button, and
        /// the text the item's tap returns becomes the result.
        /// </summary>
        static string Menu(Phone phone, string item)
        {
            phone.Tap("[slideout_black.png]");
            return phone.Tap(item);
        }

        /// <summary>
        /// Builds "pick &lt;line&gt; &lt;index&gt;", where line is the line of the picker's label.
        /// The index follows the picker's listed options, so in "väljare : 0=-- | 1=Kort |
        /// 2=Faktura", index 2 chooses Faktura.
        /// </summary>
        static string Pick(Phone phone, string picker, int index)
        {
            return phone.Do("pick " + phone.Line(picker) + " " + index);
        }

        /// <summary>
        /// Builds "type &lt;line&gt; &lt;text&gt;", typing into the entry on the same line as the
        /// given label or placeholder text.
        /// </summary>
        static string Type(Phone phone, string entry, string text)
        {
            return phone.Do("type " + phone.Line(entry) + " " + text);
        }

        [Fact]
        public void PaymentScreenStoresInvoiceOnPaperWithAPersonalNumberAndShowsItLater()
        {
            using (var phone = Phones.Registered("701000101"))
            {
                Assert.Contains("väljare : 0=-- | 1=Kort | 2=Faktura", Menu(phone, "Betalning"));
                Assert.Contains("väljare E-faktura", Pick(phone, "väljare", 2));
                // After Faktura is chosen, the second picker's line reads "väljare E-faktura".
                // Index 1 there gives the choice the next session shows as Pappersfaktura.
                Pick(phone, "väljare E-faktura", 1);
                Type(phone, "Ange ett svenskt personnummer", "19811218-9876");
                // The personal-number field being gone after Spara is what this test takes as a
                // stored invoice choice.
                Assert.DoesNotContain("Ange ett svenskt personnummer", phone.Tap("[Spara]"));
                Assert.Empty(phone.Crashes);
            }
            // A second phone registered with the same number must show the choices saved by the
            // first one.
            using (var phone = Phones.Registered("701000101"))
            {
                var screen = Menu(phone, "Betalning");
                Assert.Contains("väljare Faktura", screen);
                Assert.Contains("väljare Pappersfaktura", screen);
                Assert.DoesNotContain("Ange ett svenskt personnummer", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void PaymentScreenShowsTheAlertForAWrongEmailThenSavesTheInvoiceDetails()
        {
            using (var phone = Phones.Registered("701000102"))
            {
                Menu(phone, "Betalning");
                Pick(phone, "väljare", 2);
                Type(phone, "Ange ett svenskt personnummer", "19811218-9876");
                // Unlike the Type helper, this addresses the e-mail entry as the line below the
                // one holding "E-post".
                phone.Do("type " + (phone.Line("E-post") + 1) + " anna@example");
                Assert.Contains("== Alert: Ogiltig e-post", phone.Tap("[Spara]"));
                phone.Tap("[OK]");
                phone.Do("type " + (phone.Line("E-post") + 1) + " anna@example.se");
                phone.Tap("[Spara]");
                var customer = (JObject)Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46701000102");
                // The number is stored without its hyphen: "19811218-9876" becomes "198112189876".
                Assert.Equal("198112189876", (string)customer["personalIdentityNumber"]);
                Assert.Equal("anna@example.se", (string)customer["emailAddress"]);
                Assert.Empty(phone.Crashes);
            }
        }

        // A ten-digit number of someone born in this century is sent with its own century.
        [Fact]
        public void PaymentScreenSavesATenDigitPersonalNumberWithTheCenturyOfTheBirth()
        {
            using (var phone = Phones.Registered("701000110"))
            {
                Menu(phone, "Betalning");
                Pick(phone, "väljare", 2);
                Pick(phone, "väljare E-faktura", 1);
                Type(phone, "Ange ett svenskt personnummer", "050101-2348");
                phone.Tap("[Spara]");
                var customer = (JObject)Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46701000110");
                // "050101-2348" gets 20 in front and loses its hyphen, giving "200501012348". Its
                // last digit also passes the personnummer check digit: the weighted digit sum of
                // 050101234 is 22, so the check digit is 8.
                Assert.Equal("200501012348", (string)customer["personalIdentityNumber"]);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void AddedCardShowsMaskedAndIsRemovedAfterTheQuestion()
        {
            using (var phone = Phones.Registered("701000103"))
            {
                Menu(phone, "Betalning");
                Assert.Contains("Inget kort tillagt", Pick(phone, "väljare", 1));
                // Only the last four digits of the added card stay visible.
                Assert.Contains("**** **** **** 4242", phone.Tap("[Lägg till betalkort]"));
                Assert.Contains("== Alert: Ta bort kort", phone.Tap("[Ta bort kort]"));
                // Answering Nej keeps the card, so the masked number is still shown.
                Assert.Contains("**** **** **** 4242", phone.Tap("[Nej]"));
                phone.Tap("[Ta bort kort]");
                Assert.Contains("Inget kort tillagt", phone.Tap("[Ja]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void RefusedCardShowsTheBankCardAlertAndNoCard()
        {
            using (var phone = Phones.Registered("701000104"))
            {
                // The card this customer enters on the provider's page is one it declines.
                Phone.Server.Seed["customers"].First(c => (string)c["msisdn"] == "46701000104")["providerCard"] = "4000000000000002";
                // The seed is edited before the payment screen opens, so the declined card is in
                // place when the card is added.
                Menu(phone, "Betalning");
                Pick(phone, "väljare", 1);
                Assert.Contains("Kunde inte hämta kortuppgifterna", phone.Tap("[Lägg till betalkort]"));
                Assert.Contains("Inget kort tillagt", phone.Tap("[OK]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void CardCannotBeRemovedWhileAParkingRuns()
        {
            using (var phone = Phones.Registered("701000105"))
            {
                // What the start tab stores while a parking runs.
                Settings.SessionStarted = true;
                Menu(phone, "Betalning");
                var screen = Pick(phone, "väljare", 1);
                Assert.Contains("[Lägg till betalkort]", screen);
                // While a parking runs, adding a card is still offered, but removing one is not.
                Assert.DoesNotContain("[Ta bort kort]", screen);
            }
        }

        // Sent to the payment screen by a long-term purchase without a payment method: on Kort it
        // shows only the card section, and its "<" leads back.
        [Fact]
        public void PaymentScreenFromTheLongTermScreenShowsOnlyTheCardOnKortAndClosesWithItsButton()
        {
            using (var phone = Phones.Registered("701000109"))
            {
                phone.Tap("[flik] Långtid");
                phone.WaitFor("[Välj zon]");
                phone.Tap("[Välj registreringsnummer]");
                phone.Do("type 2 ABC123");
                phone.Tap("[Spara]");
                phone.Tap("[Välj zon]");
                phone.WaitFor("• Norrby kommun");
                phone.Tap("• Norrby kommun");
                phone.Tap("• N100");
                phone.Tap("[+]");
                phone.Tap("[Skapa parkering]");
                // The dialog buttons are answered with "answer <line>" rather than tapped.
                phone.Do("answer " + phone.Line("[Ja]"));
                phone.WaitFor("[Välj nu]");
                phone.Do("answer " + phone.Line("[Välj nu]"));
                // The selection is changed to index 2 and then to 0, so the screen checked is the
                // one after a change away from Faktura.
                Pick(phone, "väljare", 2);
                var screen = Pick(phone, "väljare", 0);
                Assert.Contains("[Lägg till betalkort]", screen);
                Assert.DoesNotContain("Personnummer", screen);
                Assert.DoesNotContain("[Spara]", screen);
                // The "<" button must lead back to the long-term purchase screen, not to the side
                // menu.
                Assert.Contains("== LongTermParkingAddNewScreen", phone.Tap("[<]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void NewUserIsOfferedInvoiceAndAValidPersonalNumberMakesItPaperInvoice()
        {
            using (var phone = Phones.New())
            {
                Phones.SendNumber(phone, "701000106");
                // Switches on the invoice option, which is off by default, before activating.
                phone.Do("toggle " + phone.Line("(av)"));
                Assert.Contains("== PaymentPopUpView", phone.Tap("[Aktivera]"));
                // The two numbers differ only in the last digit. By the personnummer check-digit
                // rule, the weighted digit sum of 811218987 is 44, so 6 is valid and 5 is not.
                Type(phone, "YYYYMMDDXXXX", "198112189875");
                Assert.Contains("Ogiltigt personnummer. Ange personnummer som ÅÅÅÅMMDDNNNN", phone.Tap("[Skapa konto]"));
                Type(phone, "YYYYMMDDXXXX", "198112189876");
                // A valid number creates the account and lands on the Parkera tab.
                Assert.Contains("[flik*] Parkera", phone.Tap("[Skapa konto]"));
                var screen = Menu(phone, "Betalning");
                Assert.Contains("väljare Faktura", screen);
                Assert.Contains("väljare Pappersfaktura", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void HistoryListsPastParkingsAndChargesNewestFirstAndARowOpensItsDetails()
        {
            using (var phone = Phones.Registered("701234567"))
            {
                var screen = Menu(phone, "Historik");
                // The screen text is passed as the failure message, so a wrong order shows the
                // whole list.
                Assert.True(screen.IndexOf("Sergels torg") < screen.IndexOf("Drottninggatan"), screen);
                screen = phone.Tap("Sergels torg");
                Assert.Contains("== InfoTicketPopup", screen);
                Assert.Contains("E100", screen);
                // The charging row's details show the energy with a decimal comma.
                Assert.Contains("18,5 kWh", screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void SettingsAreStoredAndTheReminderSwitchIsUsed()
        {
            string folder;
            using (var phone = Phones.Registered("701000107"))
            {
                // The data folder is read while the first phone is alive, so the second phone can
                // reopen the same stored settings.
                folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                Menu(phone, "Inställningar");
                phone.Do("slide " + phone.Line("reglage") + " 30");
                // Each lookup finds the first switch still showing "(på)". Three toggles therefore
                // switch off three different switches, and the reopened screen must show none on.
                for (var i = 0; i < 3; i++)
                {
                    phone.Do("toggle " + phone.Line("(på)"));
                }
                // The log length is taken before the taps, so LogSince returns only the lines they
                // cause.
                var log = LogCount();
                phone.Tap("[Mitt konto på webben]");
                // Taps the line just below the web-account button. The assertions below treat this
                // as the return to the start tab.
                phone.Do("tap " + (phone.Line("[Mitt konto på webben]") + 1));
                var lines = LogSince(log);
                Assert.Contains("I/Launcher: open https://account.parkingportal.example/", lines);
                // Back on the start tab: the reminders are cancelled, none scheduled.
                Assert.Contains("I/Notification: notification cancelled 101", lines);
                // With the reminder switch off, notification 101 is cancelled and no new one is
                // scheduled.
                Assert.DoesNotContain(lines, l => l.StartsWith("I/Notification: notification scheduled 101"));
                Assert.Empty(phone.Crashes);
            }
            // Built on the saved folder instead of a new registration, so only stored data can
            // explain the values checked here.
            using (var phone = new Phone(folder))
            {
                var screen = Menu(phone, "Inställningar");
                // The slider keeps the value 30 within its range of 1 to 60.
                Assert.Contains("reglage 30 (1-60)", screen);
                Assert.Contains("30 minuter innan parkeringen går ut", screen);
                Assert.DoesNotContain("(på)", screen);
            }
        }

        [Fact]
        public void SupportOpensTheFaqPageAndTheCustomerServiceAndTermsLinks()
        {
            using (var phone = Phones.Registered("701000108"))
            {
                Menu(phone, "Support");
                var screen = phone.Tap("Vanliga frågor");
                Assert.Contains("== FaqWebView", screen);
                Assert.Contains("webb https://parking-app.example/app/faq", screen);
                // Leaves the web view so the side menu can be opened again.
                phone.Do("back");
                // Log mark for the two link taps that follow; both URLs must appear after it.
                var log = LogCount();
                Menu(phone, "Kundtjänst");
                phone.Tap("Villkor");
                var lines = LogSince(log);
                Assert.Contains("I/Launcher: open https://www.parking-support.example/support", lines);
                Assert.Contains("I/Launcher: open https://assets.parking-support.example/pdf/Villkor.pdf", lines);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void PushMessageShowsAsANotification()
        {
            using (var phone = Phones.New())
            {
                var log = LogCount();
                phone.Do("push Parkering | Din parkering slutar om 10 minuter");
                // The notification text repeats the pushed title and body, joined by " | " as in
                // the command.
                Assert.Contains("I/Notification: notification shown: Parkering | Din parkering slutar om 10 minuter", LogSince(log));
                Assert.Empty(phone.Crashes);
            }
        }
    }
}
