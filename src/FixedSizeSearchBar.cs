/*
 * A search bar carrying a fixed text size, Size, given at construction.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class FixedSizeSearchBar : SearchBar
    {
        public float Size { get; set; }

        public FixedSizeSearchBar(float size)
        {
            Size = size;
        }
    }
}
