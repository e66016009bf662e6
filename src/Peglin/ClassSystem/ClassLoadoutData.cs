/*
 * Asset listing, for one class, its starting orbs, starting relics and five relic sets labelled as
 * overrides for common, rare, boss, rare scenario and unavailable relics.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Peglin.ClassSystem
{
    [CreateAssetMenu(menuName = "Classes/Class Loadout")]
    public class ClassLoadoutData : ScriptableObject
    {
        public Class Class;

        public List<GameObject> StartingOrbs;

        public List<Relics.Relic> StartingRelics;

        public Relics.RelicSet CommonRelicOverrides;
        public Relics.RelicSet RareRelicOverrides;
        public Relics.RelicSet BossRelicOverrides;
        public Relics.RelicSet RareScenarioRelicOverrides;

        public Relics.RelicSet UnavailableRelicOverrides;
    }
}
