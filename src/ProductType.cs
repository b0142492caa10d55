/*
 * Product type names as constants; each getter returns a fixed string literal.
 */
namespace DorneNor.Shared
{
    public static class ProductType
    {
        public static string REGULAR => "REGULAR";
        public static string LONG_TERM => "LONG_TERM";
        public static string BOTH => "BOTH";
        public static string CHARGING => "CHARGING";
    }
}
