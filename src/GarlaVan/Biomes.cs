/*
 * Gives the translated biome name for bench level 1…7; level 0 or any out-of-range level yields an
 * empty string.
 */
using HarmonyLib;
using TalveBex;
using UnityEngine;

namespace GarlaVan
{
    internal static class Biomes
    {
        private static readonly string[] Names =
        {
            "", "$garlavan_biome_meadows", "$garlavan_biome_blackforest",
            "$garlavan_biome_swamp", "$garlavan_biome_mountains",
            "$garlavan_biome_plains", "$garlavan_biome_mistlands", "$garlavan_biome_ashlands"
        };

        /// <summary>
        /// Names[0] is a blank placeholder, and the range check keeps it from ever being
        /// translated.
        /// </summary>
        public static string NameForLevel(int level) =>
            (level >= 1 && level < Names.Length) ? Translations.Get(Names[level]) : "";
    }
}
