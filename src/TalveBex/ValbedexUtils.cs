/*
 * Parses cost text made of comma-separated name:amount pairs into a dictionary of names and
 * amounts.
 */
using System;
using System.Collections.Generic;

namespace TalveBex
{
    internal static class ValbedexUtils
    {
        public static Dictionary<string, int> ParseRecipe(string text)
        {
            var result = new Dictionary<string, int>();
            if (string.IsNullOrEmpty(text))
                return result;
            // "A:5, B:x, :2, A:1" gives {A: 1}. Malformed pairs, empty names and amounts below 1
            // are dropped, and a repeated name keeps its last amount.
            foreach (string pair in text.Split(','))
            {
                string[] kv = pair.Trim().Split(':');
                if (kv.Length == 2)
                {
                    string name = kv[0].Trim();
                    if (name.Length > 0 && int.TryParse(kv[1].Trim(), out int amount) && amount >= 1)
                        result[name] = amount;
                }
            }
            return result;
        }
    }
}
