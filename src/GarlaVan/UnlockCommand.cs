/*
 * Console cheat command that adds to the local player's known recipes every recipe whose crafted
 * item's object name starts with "Valbedex_Staff_", then prints how many were new. Without a local
 * player or ObjectDB it only prints a notice.
 */
using Jotunn.Entities;

namespace GarlaVan
{
    /// <summary>
    /// Консоль `garlavan_unlock` — открыть все рецепты мода для своего персонажа.
    /// </summary>
    internal class UnlockCommand : ConsoleCommand
    {
        public override string Name => "garlavan_unlock";
        public override string Help => "Unlock all GarlaVan recipes for this character";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null || ObjectDB.instance == null)
            {
                Console.instance?.Print("garlavan_unlock: no player or ObjectDB");
                return;
            }
            int count = 0;
            foreach (Recipe r in ObjectDB.instance.m_recipes)
            {
                if (r == null || r.m_item == null)
                {
                    continue;
                }
                // Matches the prefix produced by StaffType.Prefab, so only this mod's staffs are
                // unlocked.
                if (!r.m_item.gameObject.name.StartsWith("Valbedex_Staff_"))
                {
                    continue;
                }
                // Add returns false for a name already known, so the count includes only newly
                // learned recipes.
                if (player.m_knownRecipes.Add(r.m_item.m_itemData.m_shared.m_name))
                {
                    count++;
                }
            }
            Console.instance?.Print($"garlavan_unlock: recipes unlocked: {count}");
            Jotunn.Logger.LogInfo($"garlavan_unlock: открыто рецептов: {count}");
        }
    }
}
