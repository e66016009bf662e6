/*
 * StationaryEnemy subclass that adds no members of its own.
 */
using PeglinUtils;

namespace Battle.Enemies
{
    public class SuperSapperBoss : StationaryEnemy
    {
    }
}
