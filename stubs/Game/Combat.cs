// Stand-in for the game's assembly (hits, damage types, projectiles, damage areas, rocks and buildings): plain, no real game code.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface IDestructible
{
    void Damage(HitData hit);
}

public class HitData
{
    public DamageTypes m_damage;
    public float m_pushForce;
    public float m_staggerMultiplier = 1f;
    public short m_toolTier;
    public int m_statusEffectHash;
    public Vector3 m_point;
    public Character m_attacker;

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier;
            m_chop *= multiplier; m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier;
            m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }

        public float GetTotalDamage()
        {
            // This sum includes chop and pickaxe; the game's GetTotalDamage leaves those two out.
            float total = 0f;
            foreach ((string _, float value) in Parts())
                total += value;
            return total;
        }

        // Each kind of damage by its lower-case name, as the tooltip words use them ("$inventory_fire").
        internal (string, float)[] Parts() => new[]
        {
            ("damage", m_damage), ("blunt", m_blunt), ("slash", m_slash), ("pierce", m_pierce), ("chop", m_chop),
            ("pickaxe", m_pickaxe), ("fire", m_fire), ("frost", m_frost), ("lightning", m_lightning),
            ("poison", m_poison), ("spirit", m_spirit)
        };
    }

    [Serializable]
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Flags]
    public enum DamageType
    {
        Blunt = 1, Slash = 2, Pierce = 4, Chop = 8, Pickaxe = 16, Fire = 32, Frost = 64, Lightning = 128, Poison = 256, Spirit = 512
    }

    public enum DamageModifier
    {
        Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak
    }
}

public class Projectile : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public float m_attackForce;
    public int m_statusEffectHash;
    public float m_aoe;
    public EffectList m_hitEffects = new EffectList();
    public GameObject m_spawnOnHit;
    [NonSerialized] public Character m_owner;
    [NonSerialized] public ItemDrop.ItemData m_weapon;

    // Host-facing: fired by owner with the weapon item; takes the weapon's damages, force and status effect.
    public void Setup(Character owner, ItemDrop.ItemData item)
    {
        m_owner = owner;
        m_weapon = item;
        if (item == null) return;
        // The item's base damage and force are copied unchanged; in the game a projectile takes
        // them from the attack's hit data, already scaled by skill and other bonuses.
        m_damage = item.m_shared.m_damages;
        m_attackForce = item.m_shared.m_attackForce;
        StatusEffect effect = item.m_shared.m_attackStatusEffect;
        m_statusEffectHash = effect != null ? effect.NameHash() : 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(GameObject target, Vector3 hitPoint)
    {
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        if (m_spawnOnHit != null) Instantiate(m_spawnOnHit, hitPoint, Quaternion.identity);
        IDestructible destructible = target != null ? target.GetComponentInParent<IDestructible>() : null;
        if (m_aoe > 0f) DoAOE(hitPoint);
        else if (destructible != null) destructible.Damage(MakeHit(hitPoint));
        Destroy(gameObject);
    }

    // Everything destructible within m_aoe of the point, except the owner.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoAOE(Vector3 hitPoint)
    {
        // Targets are found by scanning every behaviour and measuring to its transform position;
        // the game's DoAOE gathers colliders in a sphere instead.
        foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
        {
            if (behaviour is IDestructible destructible && behaviour != m_owner &&
                Vector3.Distance(behaviour.transform.position, hitPoint) <= m_aoe)
                destructible.Damage(MakeHit(hitPoint));
        }
    }

    private HitData MakeHit(Vector3 point) => new HitData
    {
        m_damage = m_damage, m_pushForce = m_attackForce, m_statusEffectHash = m_statusEffectHash, m_attacker = m_owner, m_point = point
    };
}

// A lingering damage area: hurts every character within m_radius each m_hitInterval seconds, gone after m_ttl.
public class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public float m_radius = 4f;
    public float m_ttl = 4f;
    public float m_hitInterval = 1f;
    private float m_age;
    private float m_hitTimer;

    private void Update()
    {
        m_age += Time.deltaTime;
        m_hitTimer -= Time.deltaTime;
        if (m_hitTimer <= 0f)
        {
            m_hitTimer = m_hitInterval;
            foreach (Character character in FindObjectsOfType<Character>())
            {
                if (Vector3.Distance(character.transform.position, transform.position) <= m_radius)
                    character.Damage(new HitData { m_damage = m_damage, m_point = character.transform.position });
            }
        }
        if (m_age >= m_ttl) Destroy(gameObject);
    }
}

// What rocks, destructibles and buildings share: health, the last hit, and the tool tier a hit needs.
public abstract class Hittable : MonoBehaviour
{
    public float m_health = 100f;
    public int m_minToolTier;
    [NonSerialized] public HitData m_lastHit;

    protected void TakeHit(HitData hit)
    {
        m_lastHit = hit;
        if (hit.m_toolTier >= m_minToolTier) m_health -= hit.GetTotalDamage();
    }
}

public class MineRock : Hittable, IDestructible
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => TakeHit(hit);
}

public class MineRock5 : Hittable, IDestructible
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => TakeHit(hit);
}

public class Destructible : Hittable, IDestructible
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => TakeHit(hit);
}

public class WearNTear : Hittable, IDestructible
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => TakeHit(hit);
}
