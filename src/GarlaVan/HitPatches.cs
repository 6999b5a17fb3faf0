/*
 * Tags staff hits with their projectile so the staff's hit rules can be applied. The OnHit and
 * DoAOE patches record the projectile being processed in a static slot. A finalizer restores the
 * slot even when the original throws, so nested calls unwind correctly. While the slot is set,
 * prefixes on Character, MineRock, MineRock5, Destructible and WearNTear damage edit the HitData
 * before the game applies it. Characters get the staff's stagger and eitr return. Rocks get a tool
 * tier, or no damage at all, depending on the ore's biome. Buildings lose their pickaxe damage.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace GarlaVan
{
    // Remembers which staff projectile a hit comes from and applies the staff's
    // stagger, eitr return and mining rules at the hit itself.
    internal static class StaffHit
    {
        /// <summary>
        /// Projectile whose OnHit or DoAOE is running right now; null outside those calls.
        /// </summary>
        private static Projectile current;
        /// <summary>
        /// Last projectile that returned eitr, so an area hit that damages several characters pays
        /// out only once per projectile.
        /// </summary>
        private static Projectile eitrGivenFor;
        private const float EitrReturnShare = 0.25f;
        private const string GiantPrefix = "giant_";
        /// <summary>
        /// Used for any "giant_" prefab that is not listed in OreBiome.
        /// </summary>
        private const int GiantBiome = 6;

        // Workbench level of the biome each ore belongs to, by prefab name.
        private static readonly Dictionary<string, int> OreBiome = new Dictionary<string, int>
        {
            { "MineRock_Copper", 2 }, { "rock4_copper", 2 }, { "MineRock_Tin", 2 },
            { "mudpile", 3 }, { "mudpile2", 3 }, { "mudpile_beacon", 3 }, { "MineRock_Iron", 3 },
            { "silvervein", 4 }, { "rock3_silver", 4 }, { "MineRock_Obsidian", 4 }, { "Leviathan", 4 },
            { "MineRock_Meteorite", 7 }, { "FlametalRockstand", 7 },
        };

        /// <summary>
        /// Maps a staff level to a vanilla tool tier: 1-2 give 0, 3 gives 1, 4-5 give 2, and 6 or
        /// more give 3.
        /// </summary>
        internal static short ToolTier(int level) =>
            (short)(level <= 2 ? 0 : level == 3 ? 1 : level <= 5 ? 2 : 3);

        /// <summary>
        /// Strips "(Clone)" and a trailing "_frac" so fragment pieces share their rock's entry. For
        /// example, "MineRock_Tin_frac(Clone)" becomes "MineRock_Tin", which gives 2. Unknown names
        /// that are not giants return 0, so any staff level can mine them.
        /// </summary>
        internal static int OreBiomeOf(string prefabName)
        {
            var name = prefabName.Replace("(Clone)", "").Trim();
            if (name.EndsWith("_frac")) name = name.Substring(0, name.Length - "_frac".Length);
            if (OreBiome.TryGetValue(name, out int biome)) return biome;
            return name.StartsWith(GiantPrefix) ? GiantBiome : 0;
        }

        /// <summary>
        /// Hands back the old value so the patch's finalizer can restore it; this keeps nested hits
        /// from clearing the outer projectile.
        /// </summary>
        internal static void Enter(Projectile projectile, out Projectile previous)
        {
            previous = current;
            current = projectile;
        }

        internal static void Leave(Projectile previous) => current = previous;

        /// <summary>
        /// Rock and building rules apply only to staff types that have a stagger option bound.
        /// </summary>
        private static bool FromEarth(out StaffType type, out int level)
        {
            type = null;
            level = 0;
            return current != null && Enchant.TryGetStaff(current.m_weapon, out type, out level) &&
                   type.CfgStagger != null;
        }

        /// <summary>
        /// Applies to every staff projectile, whether or not it has stagger.
        /// </summary>
        internal static void OnCharacter(Character target, HitData hit)
        {
            if (current == null || !Enchant.TryGetStaff(current.m_weapon, out var type, out int lvl)) return;
            if (type.CfgStagger != null) hit.m_staggerMultiplier = type.CfgStagger.Value;
            if (type.Has(SpecialKind.EitrReturn, lvl) && eitrGivenFor != current)
            {
                var player = current.m_owner as Player;
                // Only the local player's client adds eitr, and hitting oneself gives nothing
                // back.
                if (player != null && player == Player.m_localPlayer && target != player)
                {
                    eitrGivenFor = current;
                    // The return is divided by the shot count, so a multi-shot cast returns the
                    // same total as a single shot. For example, eitr 20 over 2 shots gives 20 *
                    // 0.25 / 2 = 2.5 per projectile.
                    player.AddEitr(type.Eitr(lvl) * EitrReturnShare / type.Shots(lvl));
                }
            }
        }

        /// <summary>
        /// Compares the ore's biome with the staff's level. For example, a level 3 staff on
        /// "silvervein" (4) deals nothing. The same staff on "MineRock_Iron" (3) hits with tool
        /// tier 1.
        /// </summary>
        internal static void OnRock(Component target, HitData hit)
        {
            if (!FromEarth(out _, out int lvl)) return;
            if (OreBiomeOf(target.gameObject.name) > lvl)
            {
                // A default DamageTypes is all zeros, so every kind of damage is removed, not just
                // the pickaxe part.
                hit.m_damage = default(HitData.DamageTypes);
                return;
            }
            hit.m_toolTier = ToolTier(lvl);
        }

        /// <summary>
        /// Only the pickaxe part is zeroed; the rest of the staff's damage still reaches the
        /// building.
        /// </summary>
        internal static void OnBuilding(HitData hit)
        {
            if (FromEarth(out _, out _)) hit.m_damage.m_pickaxe = 0f;
        }
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    static class StaffHit_OnHit
    {
        /// <summary>
        /// __state carries the previous projectile from Prefix to Finalizer.
        /// </summary>
        static void Prefix(Projectile __instance, out Projectile __state) => StaffHit.Enter(__instance, out __state);
        /// <summary>
        /// Runs even when OnHit throws; returning the exception passes it on unchanged after the
        /// slot is restored.
        /// </summary>
        static Exception Finalizer(Exception __exception, Projectile __state)
        { StaffHit.Leave(__state); return __exception; }
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.DoAOE))]
    static class StaffHit_DoAOE
    {
        /// <summary>
        /// Area damage goes through DoAOE, so it needs the same tagging as a direct hit.
        /// </summary>
        static void Prefix(Projectile __instance, out Projectile __state) => StaffHit.Enter(__instance, out __state);
        static Exception Finalizer(Exception __exception, Projectile __state)
        { StaffHit.Leave(__state); return __exception; }
    }

    // The Character test is here, not in OnHit: OnHit also fires for walls and the ground.
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    static class StaffHit_Character
    {
        /// <summary>
        /// Prefixes run before the game reads the HitData, so the edits take effect on this hit.
        /// </summary>
        static void Prefix(Character __instance, HitData hit) => StaffHit.OnCharacter(__instance, hit);
    }

    [HarmonyPatch(typeof(MineRock), nameof(MineRock.Damage))]
    static class StaffHit_MineRock
    {
        /// <summary>
        /// Vanilla MineRock objects go through the same biome check as ore.
        /// </summary>
        static void Prefix(MineRock __instance, HitData hit) => StaffHit.OnRock(__instance, hit);
    }

    // Ore (Iron, Crystal, Silver, ...) is a MineRock5 - MineRock.Damage is never called for it.
    [HarmonyPatch(typeof(MineRock5), nameof(MineRock5.Damage))]
    static class StaffHit_MineRock5
    {
        static void Prefix(MineRock5 __instance, HitData hit) => StaffHit.OnRock(__instance, hit);
    }

    // MineTarget (Boss_Stone pillars and rubble) - rock damage patches don't reach it.
    [HarmonyPatch(typeof(Destructible), nameof(Destructible.Damage))]
    static class StaffHit_Destructible
    {
        static void Prefix(Destructible __instance, HitData hit) => StaffHit.OnRock(__instance, hit);
    }

    // Buildings are never mined by a staff, even if the magic part of its damage hits one.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Damage))]
    static class StaffHit_Building
    {
        static void Prefix(HitData hit) => StaffHit.OnBuilding(hit);
    }
}
