using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DorneNor.Device;

namespace DorneNor.Tests
{
    // Starts the app on the phone stand-in against the in-process replacement backend, each phone
    // with a data folder of its own, and walks it through the screens the tests share.
    public static class Phones
    {
        public static Phone New()
        {
            return new Phone(Path.Combine(Path.GetTempPath(), "dornenor-tests", Guid.NewGuid().ToString("N")));
        }

        // A phone whose user has registered the number and activated it with the code from the SMS.
        public static Phone Registered(string number = "701234567")
        {
            return Register(New(), number);
        }

        // Registers and activates the number on the phone. A customer without a payment method is
        // first offered to open an account (the start tab's popup), which is closed.
        public static Phone Register(Phone phone, string number)
        {
            SendNumber(phone, number);
            phone.Do("toggle " + phone.Line("(av)"));
            if (phone.Tap("[Aktivera]").Contains("== PaymentPopUpView"))
            {
                phone.Tap("[Stäng]");
            }
            // On a loaded machine the offer can come after the tap's screen: it then covers the tabs.
            if (phone.WaitFor("[flik*]").Contains("== PaymentPopUpView"))
            {
                phone.Tap("[Stäng]");
                phone.WaitFor("[flik*]");
            }
            return phone;
        }

        // Types the number, sends it and waits until the SMS has filled in the code.
        public static void SendNumber(Phone phone, string number)
        {
            phone.Do("type " + phone.Line("Mobilnummer") + " " + number);
            phone.Do("tap " + phone.Line("[Skicka]"));
            var until = DateTime.Now.AddSeconds(10);
            while (phone.LastSms == null && DateTime.Now < until)
            {
                phone.Do("");
            }
            phone.WaitFor("<" + Code(phone) + ">");
        }

        public static string Code(Phone phone)
        {
            return Regex.Match(phone.LastSms ?? "", @"\d{4}").Value;
        }

        public static string Tap(this Phone phone, string text)
        {
            return phone.Do("tap " + phone.Line(text));
        }

        // The phone's log lines written since the count taken before a step.
        public static int LogCount()
        {
            lock (Android.Util.Log.Lines)
            {
                return Android.Util.Log.Lines.Count;
            }
        }

        public static string[] LogSince(int start)
        {
            lock (Android.Util.Log.Lines)
            {
                return Android.Util.Log.Lines.Skip(start).ToArray();
            }
        }
    }
}
