/*
 * Requests deletion of the save from the save manager when this component starts.
 */
using UnityEngine;

namespace Saving
{
    public class DeleteSaveOnStart : MonoBehaviour
    {
        void Start()
        {
            SaveManager.RequestDelete();
        }
    }
}
