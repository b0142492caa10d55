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
