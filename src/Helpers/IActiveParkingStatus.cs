/*
 * Declares one parameterless method for showing active parking status.
 */
namespace DorneNor.Shared.Helpers
{
    public interface IActiveParkingStatus
    {
        void ShowActiveParkingStatus();
    }
}
