using Xamarin.Forms;

namespace DorneNor.Shared
{
    public class FixedSizeLabel : Label
    {
        public float Size { get; set; }

        public FixedSizeLabel(float size = 0)
        {
            Size = size;
        }
    }
}
