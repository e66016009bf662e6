using UnityEngine;

namespace Loading.Pegboards
{
    /// <summary>
    /// A loaded pegboard component that links itself to other objects of the board; it runs once
    /// the whole board is built.
    /// </summary>
    public interface IPostProcessAction
    {
        void DoPostProcessAction(Transform root);
    }
}
