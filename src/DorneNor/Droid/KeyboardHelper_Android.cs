// Plain stand-in: the phone stand-in has no keyboard; hiding it only writes to the phone's log.
using Android.Util;
using DorneNor.Shared;

namespace DorneNor.Droid
{
    public class KeyboardHelper_Android : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            Log.Debug("KeyboardHelper", "keyboard hidden");
        }
    }
}
