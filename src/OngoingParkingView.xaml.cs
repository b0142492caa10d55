/*
 * Turns a session button press into a MessagingCenter message that carries that button's ClassId
 * as the licence plate.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorneNor.Shared
{
    public partial class OngoingParkingView : ContentView
    {
        public OngoingParkingView()
        {
            InitializeComponent();
        }

        void OnButtonClicked(Object sender, System.EventArgs args)
        {
            var button = (Button)sender;
            var licensePlate = button.ClassId;
            // Subscribers receive this only if they register for this exact sender type and
            // message name.
            MessagingCenter.Send(this, "StopSessionForLicensePlate", licensePlate);
        }
    }
}
