/*
 * Adds a 1×1 text entry to the given stack and focuses it to bring up the keyboard, then fades the
 * stack out and back in over 300 ms each. On the timer's second 200 ms tick, it cancels the timer,
 * hides the keyboard and hides the entry.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace DorneNor.Shared
{
	public class AndroidWhiteScreenWorkaround
	{
		Entry entry;
		static Timer keyboardTimer;
		int counter;

		public AndroidWhiteScreenWorkaround(StackLayout baseStack)
		{
			entry = new Entry { Keyboard = Keyboard.Text, WidthRequest = 1, HeightRequest = 1 };
			baseStack.Children.Add(entry);
			entry.Focus();
			startFunctionality(baseStack);
		}

		async void startFunctionality(StackLayout baseStack)
		{
			keyboardTimer = new Timer((o) =>
			{
				hideKeyboardOnTimer();
			}, null, 0, 200);

			await baseStack.FadeTo(0, 300);
			await baseStack.FadeTo(1, 300);
		}

		void hideKeyboardOnTimer()
		{
			counter++;
			if (counter > 1)
			{
				keyboardTimer.Cancel();
				keyboardTimer = null;
				counter = 0;
				DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.GlobalInstance).HideKeyboard();
				entry.IsVisible = false;
			}
		}
	}
}
