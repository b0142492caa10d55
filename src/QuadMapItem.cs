using System;
using System.Drawing;
using DorneNor.Shared.Helpers.QuadTreeLib;

namespace DorneNor.Shared
{
    /// <summary>
    /// A map item in the quad tree: the bounds of its coordinates (X longitude, Y latitude) and
    /// the item to draw. The bounds are fixed, so BoundsChanged is never raised.
    /// </summary>
    public class QuadMapItem : IQuadObject
    {
        public RectangleF Bounds { get; }
        public MapItemObject MapItemObject { get; }

        public event EventHandler BoundsChanged
        {
            add { }
            remove { }
        }

        public QuadMapItem(RectangleF bounds, MapItemObject mapItemObject)
        {
            Bounds = bounds;
            MapItemObject = mapItemObject;
        }
    }
}
