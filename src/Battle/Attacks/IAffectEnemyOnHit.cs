using Battle.Enemies;
using Relics;

namespace Battle.Attacks
{
    /// <summary>
    /// An orb behaviour that acts on each enemy its attack hits.
    /// </summary>
    public interface IAffectEnemyOnHit
    {
        void AffectEnemy(Enemy enemy, RelicManager rm, int critCount);
    }
}
