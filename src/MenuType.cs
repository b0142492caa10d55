namespace DorneNor.Shared
{
    /// <summary>
    /// The screen a menu item leads to.
    /// </summary>
    public enum MenuType
    {
        StartParking
    }
}
