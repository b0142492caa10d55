/*
 * Subclass of Entry that adds no members or behavior of its own.
 */
using Xamarin.Forms;
namespace DorneNor.Shared
{
    public class CustomEntry :Entry
    {
        public CustomEntry()
        {
        }
    }
}
