/*
 * Sorts damage into three groups: melee, ranged and magic.
 */
namespace TalveBex
{
    internal enum DamageGroup
    {
        Melee,
        Ranged,
        Magic,
    }
}
