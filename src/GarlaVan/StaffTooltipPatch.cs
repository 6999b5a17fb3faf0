/*
 * Appends the staff's special lines to the tooltip under an orange heading. The AOE label comes
 * first when the staff's level has one. Items that are not staffs, and staffs with nothing to
 * show, keep the vanilla text.
 */
using HarmonyLib;
using ItemData = ItemDrop.ItemData;
using TalveBex;

namespace GarlaVan
{
    // Adds the staff's specials in their own block at the end of the tooltip.
    [HarmonyPatch(typeof(ItemData), nameof(ItemData.GetTooltip),
        new[] { typeof(ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    static class StaffTooltipPatch
    {
        static void Postfix(ItemData item, ref string __result)
        {
            if (!Enchant.TryGetStaff(item, out var type, out int lvl)) return;
            var specials = MagicConfirm.SpecialLines(type, lvl, -1);
            if (type.HasAoe(lvl)) specials = Translations.Get(type.AoeLabelKey) + "\n" + specials;
            if (specials.Length > 0)
                __result += "\n\n<color=orange>" + Translations.Get("$garlavan_specials") +
                            "</color>\n" + specials.TrimEnd('\n');
        }
    }
}
