// Plain stand-in for Android.OS and Android.Runtime (Mono.Android): the phone runs Android 13 (API 33).
namespace Android.OS
{
    /// <summary>API levels by name, with the real level numbers.</summary>
    public enum BuildVersionCodes
    {
        O = 26,
        S = 31,
        Tiramisu = 33
    }

    public class Build
    {
        public class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are fixed here: nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
