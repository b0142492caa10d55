using System;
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
            string folder;
            using (var phone = Phones.New())
            {
                Assert.Contains("== RegisterView", phone.Screen);
                Phones.SendNumber(phone, "701112233");
                Assert.Contains("== ConfirmDeviceView", phone.Screen);
                phone.Do("toggle " + phone.Line("(av)"));
                Assert.Contains("== PaymentPopUpView", phone.Tap("[Aktivera]"));
                Assert.Contains("[flik*] Parkera", phone.Tap("[Stäng]"));
                folder = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                Assert.Equal("46701112233", Settings.Msisdn);
            }
            using (var phone = new Phone(folder))
            {
                Assert.Contains("[flik*] Parkera", phone.Screen);
            }
        }
    }
}
