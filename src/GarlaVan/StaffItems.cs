/*
 * Registers the blank staff and one item per staff type and level with Jotunn, then fills in their
 * combat stats from each type's settings. AddAll sets up the status effects, the blank and its
 * recipe. It then clones each type's vanilla staff once per level, and each clone gets its own
 * recoloured and scaled projectile, hit effects, splash radius and, at PoisonPool levels, a
 * lingering poison area. Each clone's ItemDrop is kept in the staffs list, which Refresh walks to
 * rewrite damage, eitr cost, shot count, push force, status effect and pool damage. Refresh
 * therefore does nothing until AddAll has filled that list.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace GarlaVan
{
    /// <summary>
    /// The blank staff and every staff item of every type and level, cloned from the type's
    /// vanilla staff and tinted to its element.
    /// </summary>
    internal static class StaffItems
    {
        private const string BlankPrefab = "Valbedex_Staff_Blank";
        /// <summary>Splash radius in metres from CfgAoeFromLevel on; BigBlast makes it larger.</summary>
        private const float Splash = 3f;
        /// <summary>
        /// Replaces Splash as the projectile's radius at levels that have BigBlast, even when
        /// HasAoe also holds.
        /// </summary>
        private const float BigSplash = 5f;
        /// <summary>
        /// Multiplies the configured push at levels with PushBig, so a push setting of 30 becomes
        /// 60.
        /// </summary>
        private const float BigPush = 2f;
        /// <summary>The poison pool deals the staff's poison damage over this many seconds.</summary>
        private const float PoolSeconds = 4f;

        /// <summary>
        /// One registered staff: its type, its level, and the ItemDrop whose shared data Refresh
        /// rewrites.
        /// </summary>
        private class Staff
        {
            public StaffType Type;
            public int Level;
            public ItemDrop Drop;
        }

        /// <summary>
        /// Filled by AddAll in type order, with levels 1 up to MaxLevel inside each type.
        /// </summary>
        private static readonly List<Staff> staffs = new List<Staff>();

        public static void AddAll()
        {
            StaffEffects.AddAll();
            AddBlank();
            Recipes.AddBlank();
            foreach (StaffType type in Plugin.StaffTypes)
            {
                // Levels run from 1 to MaxLevel inclusive, so 4 types with a MaxLevel of 5 give 20
                // staffs.
                for (int level = 1; level <= StaffType.MaxLevel; level++)
                {
                    staffs.Add(new Staff { Type = type, Level = level, Drop = AddStaff(type, level) });
                }
            }
            Jotunn.Logger.LogInfo($"Посохов добавлено: {staffs.Count}");
        }

        private static void AddBlank()
        {
            // The blank is a copy of the first staff type's vanilla item, so StaffTypes must hold
            // at least one type.
            CustomItem blank = new CustomItem(BlankPrefab, Plugin.StaffTypes[0].Vanilla);
            ItemDrop.ItemData.SharedData shared = blank.ItemDrop.m_itemData.m_shared;
            shared.m_name = BlankStaff.Name;
            shared.m_description = BlankStaff.Name + "_desc";
            // The blank has no damage of its own until it is enchanted.
            shared.m_damages = new HitData.DamageTypes();
            ItemManager.Instance.AddItem(blank);
        }

        /// <summary>
        /// Clones the type's vanilla staff under type.Prefab(level) and sets its look, splash and
        /// pool; damage and the other stats stay as cloned until Refresh runs.
        /// </summary>
        private static ItemDrop AddStaff(StaffType type, int level)
        {
            string name = type.Prefab(level);
            CustomItem item = new CustomItem(name, type.Vanilla);
            ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
            shared.m_name = type.ItemName(level);
            shared.m_description = type.Description;

            ElementColor color = ElementColor.For(type.Element);
            float scale = StaffType.VisualScale(level);
            // The copied projectile is named after the staff plus "_projectile" and scaled by
            // VisualScale(level), so each level can look different; it becomes the attack's
            // projectile only once every change below is made.
            GameObject projectile = Recolor.ClonePrefab(shared.m_attack.m_attackProjectile, name + "_projectile", color,
                go => Recolor.ScaleVisual(go, scale));
            // Trails get their own, paler tint over the element's one.
            foreach (TrailRenderer trail in projectile.GetComponentsInChildren<TrailRenderer>(true))
            {
                // The true argument includes inactive children, so trails switched off in the
                // prefab are tinted too.
                Recolor.Apply(trail.gameObject, color.TrailHue, color.TrailSaturation, color.Max);
            }
            Projectile shot = projectile.GetComponent<Projectile>();
            // Hit effects are copied and tinted the same way, under the staff's name and at the
            // same scale.
            shot.m_hitEffects = Recolor.CloneEffects(shot.m_hitEffects, name, color, go => Recolor.ScaleVisual(go, scale));
            // The splash level is read once here, so a change applies after restart.
            shot.m_aoe = type.Has(SpecialKind.BigBlast, level) ? BigSplash : type.HasAoe(level) ? Splash : 0f;
            if (type.Has(SpecialKind.PoisonPool, level))
            {
                // The pool is its own registered prefab named after the staff and spawned where
                // the shot hits; its damage is left empty here and set by Refresh.
                GameObject pool = PrefabManager.Instance.CreateEmptyPrefab(name + "_pool");
                Aoe aoe = pool.AddComponent<Aoe>();
                // The pool uses the normal 3 m radius even at BigBlast levels and hits once a
                // second for PoolSeconds.
                aoe.m_radius = Splash;
                aoe.m_ttl = PoolSeconds;
                aoe.m_hitInterval = 1f;
                PrefabManager.Instance.AddPrefab(pool);
                shot.m_spawnOnHit = pool;
            }
            shared.m_attack.m_attackProjectile = projectile;
            ItemManager.Instance.AddItem(item);
            return item.ItemDrop;
        }

        /// <summary>Sets every staff's stats from its type at its level; safe to run again.</summary>
        public static void Refresh()
        {
            foreach (Staff staff in staffs)
            {
                StaffType type = staff.Type;
                int level = staff.Level;
                ItemDrop.ItemData.SharedData shared = staff.Drop.m_itemData.m_shared;
                // A new DamageTypes leaves every kind not set below at zero, which is why a second
                // run gives the same result as the first.
                HitData.DamageTypes damages = new HitData.DamageTypes { m_blunt = type.Damage(level), m_pickaxe = type.Mining(level) };
                float burn = type.Burn(level);
                // Burn goes only to the element that DotKind names; any other string, or null,
                // matches no case and the staff then deals no element damage.
                switch (type.DotKind)
                {
                    case "Fire": damages.m_fire = burn; break;
                    case "Poison": damages.m_poison = burn; break;
                    case "Frost": damages.m_frost = burn; break;
                    case "Lightning": damages.m_lightning = burn; break;
                }
                shared.m_damages = damages;
                shared.m_attack.m_attackEitr = type.Eitr(level);
                shared.m_attack.m_projectiles = type.Shots(level);
                // Without a push setting, the attack force copied from the vanilla staff stays as
                // it is.
                if (type.CfgPush != null)
                {
                    shared.m_attackForce = type.CfgPush.Value * (type.Has(SpecialKind.PushBig, level) ? BigPush : 1f);
                }
                // EffectOf picks at most one effect, and its null result clears any effect set by
                // an earlier run.
                shared.m_attackStatusEffect = EffectOf(type, level);

                Projectile shot = shared.m_attack.m_attackProjectile.GetComponent<Projectile>();
                // Only staffs that AddStaff gave a pool have m_spawnOnHit set.
                if (shot.m_spawnOnHit != null)
                {
                    // Each pool hit deals a quarter of burn as poison, so a burn of 20 gives 5 per
                    // hit, whatever the staff's DotKind.
                    shot.m_spawnOnHit.GetComponent<Aoe>().m_damage = new HitData.DamageTypes { m_poison = burn / PoolSeconds };
                }
            }
        }

        /// <summary>
        /// Checks Soaked, ArmorBreak, Weaken, then Freeze and returns the first one the level has,
        /// so a level with both Weaken and Freeze gets only Weaken.
        /// </summary>
        private static StatusEffect EffectOf(StaffType type, int level)
        {
            if (type.Has(SpecialKind.Soaked, level)) return StaffEffects.Soaked;
            if (type.Has(SpecialKind.ArmorBreak, level)) return StaffEffects.ArmorBreak;
            if (type.Has(SpecialKind.Weaken, level)) return StaffEffects.Weaken;
            if (type.Has(SpecialKind.Freeze, level)) return StaffEffects.Freeze;
            return null;
        }
    }
}
