namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg whose type changes during the battle. Ids are generated on the originals before the
    /// board is copied, so each prediction copy is paired with its original and takes its type
    /// before every prediction.
    /// </summary>
    public interface IDummiablePegTypeChanger
    {
        void GenerateId();
        string GetId();
        void SetDummyStatus(bool status);
        Peg.PegType GetPegType();
        void SetPegType(Peg.PegType pType);
    }
}
