/*
 * Runs the plugin's startup once and checks what it leaves behind: the config sections and a
 * default recipe, the staff type count and its log line, a translation, the Harmony patches and a
 * console command.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace GarlaVan.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_BindsTheConfigLoadsTranslationsAndAppliesEveryPatch()
        {
            // Reset comes first, and every check below reads the config, log and patch state it
            // leaves.
            Game.Reset();
            string config = File.ReadAllText(Game.Host.Plugin.Config.ConfigFilePath);
            Assert.Equal(6, Plugin.StaffTypes.Count);
            Assert.Contains("Info: GarlaVanStaffs 1.0.0: типов посохов 6", Game.Log);
            foreach (string section in new[] { "0. Workbench", "0. Workbench upgrades", "0. Balance", "1. Blank staff",
                         "2. Fire", "3. Water", "4. Poison", "5. Earth", "6. Ice", "7. Arcane" })
            {
                Assert.Contains("[" + section + "]", config);
            }
            Assert.Contains("Recipe = Wood:13, Resin:7, Feathers:4", config);
            Assert.Equal("Magic workbench", TalveBex.Translations.Get("$garlavan_table"));
            // Counts each type carrying a HarmonyPatch attribute as one patch class. The equality
            // two lines down holds only if each class patches exactly one method owned by this
            // plugin's GUID, so a class patching two methods or none fails it.
            int patchClasses = typeof(Plugin).Assembly.GetTypes().Count(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);
            int patched = Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.PluginGUID));
            Assert.Equal(patchClasses, patched);
            Game.Host.RunLine("garlavan_unlock");
            // Passes only if the console printed no line starting with "Unknown command", which
            // requires the command to be registered during startup.
            Assert.DoesNotContain(global::Console.instance.m_lines, l => l.StartsWith("Unknown command"));
        }
    }
}
