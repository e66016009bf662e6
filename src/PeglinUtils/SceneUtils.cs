/*
 * Gathers every T component under each root object of the active scene into one new list, going
 * root by root.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeglinUtils
{
    public static class SceneUtils
    {
        public static List<T> Find<T>()
        {
            List<T> results = new List<T>();

            Scene scene = SceneManager.GetActiveScene();

            foreach (GameObject gameObj in scene.GetRootGameObjects())
            {
                // By default GetComponentsInChildren skips inactive objects, so components on them
                // are left out.
                var childResults = gameObj.GetComponentsInChildren<T>();
                results.AddRange(childResults);
            }
            return results;
        }
    }
}
