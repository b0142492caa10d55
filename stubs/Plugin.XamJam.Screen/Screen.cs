// Plain stand-in for Plugin.XamJam.Screen: the phone's screen is 360x640 (device-independent
// units; 1080x1920 pixels at scale 3).
using Plugin.XamJam.Screen.Abstractions;

namespace Plugin.XamJam.Screen.Abstractions
{
    public struct ScreenSize
    {
        public ScreenSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }
}

namespace Plugin.XamJam.Screen
{
    public class CrossScreen
    {
        public static CrossScreen Current { get; } = new CrossScreen();

        public ScreenSize Size => new ScreenSize(360, 640);
    }
}
