namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg that turns its collision on and off; its prediction copy takes the original's state.
    /// </summary>
    public interface IDummiableCollisionTogglePeg
    {
        bool GetCollisionEnabled();
        void SetCollisionEnabled(bool collisionEnabled);
    }
}
