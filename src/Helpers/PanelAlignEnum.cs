/*
 * Two alignment choices, left or right; paLeft is 0, the default.
 */
namespace DorneNor.Shared.Helpers
{
    public enum PanelAlignEnum
    {
        paLeft,
        paRight
    }
}
