namespace DorneNor.Shared
{
    /// <summary>
    /// The kind of action button a long-term ticket row shows (LongTimeTicketsViewModel.ButtonType).
    /// No state is set or read by name yet, so the type holds no named member.
    /// </summary>
    public enum ButtonState
    {
    }
}
