/*
 * Names four quadrants, numbered implicitly NW 0, NE 1, SW 2, SE 3.
 */
namespace DorneNor.Shared.Helpers.QuadTreeLib
{
    public enum Direction { NW, NE, SW, SE };
}
