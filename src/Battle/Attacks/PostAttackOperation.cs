using Battle.StatusEffects;

namespace Battle.Attacks
{
    /// <summary>
    /// An orb behaviour that runs once the orb's attack has finished.
    /// </summary>
    public interface PostAttackOperation
    {
        void HandleAttackFinished(PlayerStatusEffectController statusController);
    }
}
