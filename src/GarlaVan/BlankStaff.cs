/*
 * Holds the name token that the blank staff item is registered under.
 */
using TalveBex;

namespace GarlaVan
{
    internal static class BlankStaff
    {
        internal const string Name = "$garlavan_staff_blank";
    }
}
