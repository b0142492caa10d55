/*
 * Xamarin.Forms label carrying a size value, optionally supplied at construction.
 */
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class FixedSizeLabel : Label
    {
        public float Size { get; set; }

        /// <summary>
        /// Leaves Size at 0.
        /// </summary>
        public FixedSizeLabel()
        {
        }

        public FixedSizeLabel(float size)
        {
            Size = size;
        }
    }
}
