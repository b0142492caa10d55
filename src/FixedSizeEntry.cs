/*
 * Xamarin.Forms entry that carries a size value, set through its constructor.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class FixedSizeEntry : Entry
    {
        public float Size;

        public FixedSizeEntry(float size)
        {
            Size = size;
        }
    }
}
