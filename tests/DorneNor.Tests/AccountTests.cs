/*
 * Runs account flows end to end on a simulated phone: registering by number and SMS code,
 * restarting on the same data, checking the code, logging out and surviving a server outage. Most
 * tests drive a Phone created through the Phones helpers, read its text screen after each command,
 * and check the values in Settings and the phone's Crashes list. One test instead starts the
 * Device program as a child process and feeds it commands on standard input. Two tests reuse the
 * folder in PHONE_DATA_DIR for a second phone to stand for a restart. Server faults are switched
 * on only inside try/finally, so later tests get a working server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DorneNor.Device;
using DorneNor.Shared;
using Xunit;

namespace DorneNor.Tests
{
    public class AccountTests
    {
        [Fact]
        public void FirstStartRegistersAndARestartGoesStraightToTheTabs()
        {
            // The data folder is read inside the first using block so that the second phone can
            // reopen the same saved state after the first one is disposed.
            string folder;
            using (var phone = Phones.New())
            {
                Assert.Contains("== RegisterView", phone.Screen);
                Phones.SendNumber(phone, "701112233");
                Assert.Contains("== ConfirmDeviceView", phone.Screen);
                // phone.Line gives the row number that the toggle command needs; the row showing
                // "(av)" is switched before the code is activated.
                phone.Do("toggle " + phone.Line("(av)"));
                Assert.Contains("== PaymentPopUpView", phone.Tap("[Aktivera]"));
                Assert.Contains("[flik*] Parkera", phone.Tap("[Stäng]"));
                folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                // Only the national digits were sent, yet the stored number is expected to start
                // with 46.
                Assert.Equal("46701112233", Settings.Msisdn);
            }
            // A new Phone on the same folder stands for a restart, and the first screen is
            // expected to be the tabs rather than the register view.
            using (var phone = new Phone(folder))
            {
                Assert.Contains("[flik*] Parkera", phone.Screen);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void TheStartCommandFindsItsBackendAsItWasLeftAfterARestart()
        {
            // A fresh temp folder for each run keeps this test from reading data left behind by
            // other tests or earlier runs.
            var folder = Path.Combine(Path.GetTempPath(), "dornenor-tests", Guid.NewGuid().ToString("N"));
            // The first run registers through numbered rows; the empty string writes a blank line,
            // which spends one more two-second slot before the toggle.
            Assert.Contains("[flik*] Parkera", Start(folder, "type 5 701234567", "tap 7", "", "toggle 9", "tap 10"));
            // Betalning asks the backend for the customer of the device registered before the restart.
            var screen = Start(folder, "tap 4", "tap 16");
            // The masked card shows that the backend still found the customer of the device
            // registered before the restart.
            Assert.Contains("== PaymentInfoScreen", screen);
            Assert.Contains("**** **** **** 4242", screen);
        }

        // Runs the start command on the phone data folder, a command every two seconds, then quits.
        static string Start(string folder, params string[] commands)
        {
            // Device.dll is expected in the test assembly's output folder, next to the tests.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["PHONE_DATA_DIR"] = folder;
            // Removing PARKING_API_URL keeps any value inherited from the test process out of the
            // child's environment.
            start.Environment.Remove("PARKING_API_URL");
            using (var program = Process.Start(start))
            {
                // Reading starts before any command is written so the output pipe keeps draining
                // while the loop sleeps; a child that fills its output pipe would otherwise block.
                var output = program.StandardOutput.ReadToEndAsync();
                foreach (var command in commands)
                {
                    // With five commands the sleeps alone take ten seconds before quit is sent.
                    Thread.Sleep(2000);
                    program.StandardInput.WriteLine(command);
                }
                program.StandardInput.WriteLine("quit");
                // WaitForExit returns false after 60 seconds without throwing; output.Result then
                // waits until the child closes its output.
                program.WaitForExit(60000);
                return output.Result;
            }
        }

        [Fact]
        public void RegisterRefusesAShortNumberAndAFourthCodeWithinTwoMinutes()
        {
            using (var phone = Phones.New())
            {
                // Five digits are typed to get the invalid-number alert, which is then closed with
                // its first button.
                phone.Do("type " + phone.Line("Mobilnummer") + " 70111");
                Assert.Contains("Ogiltigt mobilnummer.", phone.Tap("[Skicka]"));
                phone.Do("answer 1");
                // Each round sends a code for the same number and goes back through "Skicka en ny
                // kod", so three codes have been sent when the fourth send is refused.
                for (var i = 0; i < 3; i++)
                {
                    Phones.SendNumber(phone, "701112244");
                    phone.Tap("Skicka en ny kod");
                }
                phone.Do("type " + phone.Line("Mobilnummer") + " 701112244");
                Assert.Contains("För många koder har skickats.", phone.Tap("[Skicka]"));
            }
        }

        [Fact]
        public void ANumberTypedWithAPlusAndTheCountryCodeIsRegisteredWithTheCodeOnce()
        {
            // The number is typed with a plus and the country code, and 46 must appear in the
            // stored number only once.
            using (var phone = Phones.Registered("+46701112299"))
            {
                Assert.Equal("46701112299", Settings.Msisdn);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void ActivationNeedsTheFourDigitsOfTheSms()
        {
            using (var phone = Phones.New())
            {
                Phones.SendNumber(phone, "701112255");
                // The real code is read from the phone so that a wrong four-digit code can be
                // built from it.
                var code = Phones.Code(phone);
                phone.Do("toggle " + phone.Line("(av)"));
                phone.Do("type " + phone.Line("Aktiveringskod") + " 123");
                Assert.Contains("Aktiveringskoden måste vara fyra siffror.", phone.Tap("[Aktivera]"));
                phone.Do("answer 1");
                // Typing 1111 when the code is 0000 and 0000 otherwise always gives four digits
                // that differ from the real code.
                phone.Do("type " + phone.Line("Aktiveringskod") + " " + (code == "0000" ? "1111" : "0000"));
                Assert.Contains("Fel kod. Försök igen.", phone.Tap("[Aktivera]"));
                phone.Do("answer 1");
                phone.Do("type " + phone.Line("Aktiveringskod") + " " + code);
                Assert.Contains("== PaymentPopUpView", phone.Tap("[Aktivera]"));
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public void LogOutFromSettingsReturnsToRegisterAndClearsTheAccount()
        {
            using (var phone = Phones.Registered("701112266"))
            {
                phone.Tap("[slideout_black.png]");
                phone.Tap("Inställningar");
                phone.Tap("[Logga ut]");
                Assert.Contains("== RegisterView", phone.Do("answer 1"));
                // Logout is checked in Settings as well as on screen: the user id is empty and the
                // register status is false.
                Assert.Equal("", Settings.UserId);
                Assert.False(Settings.RegisterStatus);
            }
        }

        [Fact]
        public void AnOutageDuringTheUserIdCheckSendsTheUserToRegisterWithoutACrash()
        {
            string folder;
            using (var phone = Phones.Registered("701112277"))
            {
                folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                // The user id is cleared while the first phone is still open, so the restarted
                // phone starts without one.
                Settings.UserId = "";
            }
            // The outage covers only the restarted phone and is reset in finally.
            Phone.Server.Unavailable = true;
            try
            {
                using (var phone = new Phone(folder))
                {
                    // The register view goes on to the code of the number used last.
                    Assert.Contains("== ConfirmDeviceView", phone.WaitFor("== ConfirmDeviceView"));
                    Assert.Empty(phone.Crashes);
                    Assert.Equal("", Settings.UserId);
                }
            }
            finally
            {
                Phone.Server.Unavailable = false;
            }
        }
    }
}
