using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Utils;
using UnityEngine;

namespace GarlaVan
{
    /// <summary>
    /// The values follow declaration order, so inserting a member shifts the numbers of those after
    /// it.
    /// </summary>
    internal enum SpecialKind
    {
        Burst2,
        Fan3,
        BigBlast,
        Soaked,
        ArmorBreak,
        Weaken,
        PoisonPool,
        Freeze,
        // a quarter of the eitr cost comes back to the caster
        EitrReturn,
        PushBig,
    }
}
