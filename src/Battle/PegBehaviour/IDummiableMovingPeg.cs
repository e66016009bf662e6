using UnityEngine;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// A peg mover whose prediction copy follows the original: the copy is found by the shared id
    /// and takes the original's position and scale on every simulation step.
    /// </summary>
    public interface IDummiableMovingPeg
    {
        string GetId();
        void SetDummyStatus(bool status);
        Vector3 GetPosition();
        void SetPosition(Vector3 position);
        Vector3 GetScale();
        void SetScale(Vector3 scale);
    }
}
