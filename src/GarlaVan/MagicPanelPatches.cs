/*
 * Hooks the inventory GUI: it builds the magic panel on Awake and ticks it after every Update.
 * While the confirm dialog is open, the dialog takes Escape and the B button first.
 */
using HarmonyLib;
using UnityEngine;

namespace GarlaVan
{
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    static class MagicPanel_Create
    {
        static void Postfix(InventoryGui __instance) => MagicPanel.Create(__instance);
    }

    // Escape or the pad's B button closes the confirm dialog instead of the inventory.
    [HarmonyPatch(typeof(InventoryGui), "Update")]
    static class MagicPanel_Update
    {
        static bool Prefix()
        {
            if (!MagicConfirm.IsOpen) return true;
            if (ZInput.GetKeyDown(KeyCode.Escape, true) || ZInput.GetButtonDown("JoyButtonB"))
            {
                MagicConfirm.Close();
                // Returning false skips the original Update for this frame, so the same key press
                // does not also close the inventory.
                return false;
            }
            return true;
        }

        static void Postfix(InventoryGui __instance) => MagicPanel.Tick(__instance);
    }
}
