// The battle's content: orbs, pegs and enemies, as prefabs of the game's own classes.
using System.Collections.Generic;
using Battle.Attacks;
using UnityEngine;

namespace Host
{
    public static partial class Content
    {
        private static GameObject _regularPeg;

        public static GameObject RegularPegPrefab => _regularPeg;

        public static List<GameObject> Orbs { get; private set; }

        private static IEnumerable<GameObject> MakeOrbs()
        {
            yield return Orb("StoneOrb", "orb_stone");
            yield return Orb("SparkOrb", "orb_spark");
        }

        private static GameObject Orb(string name, string locName)
        {
            return Prefab(name, go =>
            {
                go.AddComponent<CircleCollider2D>();
                go.AddComponent<Rigidbody2D>();
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<PachinkoBall>();
                var attack = go.AddComponent<SimpleAttack>();
                attack.locNameString = locName;
            }, "Orbs/" + name + ".prefab", "Orbs");
        }

        private static GameObject RegularPeg()
        {
            _regularPeg = Prefab("RegularPeg", go =>
            {
                go.tag = "Peg";
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<CircleCollider2D>();
                go.AddComponent<global::RegularPeg>();
            }, "RegularPeg");
            return _regularPeg;
        }

        private static GameObject Enemy(string name, float health, float damage)
        {
            return Prefab(name, go => { }, "Enemies/" + name + ".prefab", "Enemies");
        }
    }
}
