namespace DorneNor.Shared
{
    /// <summary>
    /// Hides the phone's soft keyboard (Android implementation, registered by MainActivity).
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
