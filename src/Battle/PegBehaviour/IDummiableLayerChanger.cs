namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg that changes its physics layer while playing; its prediction copy takes the
    /// original's layer on every simulation step.
    /// </summary>
    public interface IDummiableLayerChanger
    {
        string GetId();
        void SetDummyStatus(bool status);
        int GetLayer();
        void SetLayer(int layer);
    }
}
