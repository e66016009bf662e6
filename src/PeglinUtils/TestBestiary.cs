/*
 * On enable, loads every bestiary enemy prefab and logs whether it has an Enemy component and
 * whether that component's locKey equals the data's LocKey followed by "_name".
 */
using Battle.Enemies;
using Loading;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PeglinUtils {
    public class TestBestiary : MonoBehaviour
    {
        private void OnEnable()
        {
            foreach (EnemyData enemyData in AssetLoading.Instance.Bestiary.enemyDataList)
            {
                // WaitForCompletion blocks until each prefab has loaded, so the whole list is
                // checked within this one OnEnable call.
                Enemy e = Addressables.LoadAssetAsync<GameObject>(enemyData.enemyPrefabAssetReference).WaitForCompletion().GetComponent<Enemy>();
                if (e == null)
                {
                    Debug.LogError($"Found no enemy script for {enemyData.LocKey}, asset {enemyData.enemyPrefabAssetReference}");
                    continue;
                }
                if (e.locKey.Equals(enemyData.LocKey + "_name"))
                {
                    Debug.Log($"Checked {enemyData.LocKey} successfully");
                }
                else
                {
                    Debug.LogError($"Data file loc key for {enemyData.LocKey} does not match {e.locKey}");
                }
            }
        }
    }
}
