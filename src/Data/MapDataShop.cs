/*
 * Map node data for shop rooms; it only reports the store scene type.
 */
using UnityEngine;

namespace Data
{
    [CreateAssetMenu(fileName = "New Shop",menuName = "Scenarios/ShopRoom")]
    public class MapDataShop : MapData
    {
        public override SceneType GetSceneType()
        {
            return SceneType.STORE;
        }
    }
}
