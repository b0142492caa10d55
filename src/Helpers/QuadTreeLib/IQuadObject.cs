/*
 * Quad-tree items expose RectangleF bounds and a BoundsChanged event.
 */
using System;
using System.Drawing;

namespace DorneNor.Shared.Helpers.QuadTreeLib
{
    public interface IQuadObject
    {
        RectangleF Bounds { get; }
        event EventHandler BoundsChanged;
    }
}
