/*
 * Wraps MessagingCenter so that messages are keyed by the name of an Events value: Notify sends
 * from one shared private object, and Subscribe accepts any sender but passes only the argument on
 * to the callback.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public static class Utilities
    {
        private static readonly object sender = new object();

        public static void Subscribe<TArgs>(this object subscriber, Events eventSubscribed, Action<TArgs> callBack)
        {
            MessagingCenter.Subscribe<object, TArgs>(subscriber, eventSubscribed.ToString(), (e, a) =>
            {
                callBack(a);
            });
        }

        public static void Notify<TArgs>(Events eventNotified, TArgs argument)
        {
            MessagingCenter.Send(sender, eventNotified.ToString(), argument);
        }


    }
}
