namespace DorneNor.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            // The notification icon (the app's small icon drawable).
            public const int ZalreroConnectSmallIcon = 0x7f020000;
        }
    }
}
