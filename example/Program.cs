using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarlaVan.Example;

// Boots the game with the plug-in, prints what it registered, then hands each line of standard
// input to the game's console and runs a frame, until the input ends.
GameHost host = GameHost.Boot(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));

void Print(string what, IEnumerable<string> names)
{
    List<string> list = names.ToList();
    System.Console.WriteLine($"{what} ({list.Count}): {string.Join(", ", list)}");
}

PieceTable hammer = Vanilla.Prefabs["Hammer"].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
Print("Pieces", hammer.m_pieces.Where(p => !Vanilla.Prefabs.ContainsKey(p.name)).Select(p => p.name));
Print("Items", host.Db.m_items.Where(i => !Vanilla.Items.Contains(i)).Select(i => i.name));
Print("Recipes", host.Db.m_recipes.Where(r => !Vanilla.Recipes.Contains(r)).Select(r => r.name));
Print("Status effects", host.Db.m_StatusEffects.Where(s => !Vanilla.StatusEffects.Contains(s)).Select(s => s.name));

string line;
while ((line = System.Console.In.ReadLine()) != null)
{
    host.RunLine(line);
}
