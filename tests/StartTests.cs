/*
 * Checks that booting points the PersistentUI canvas at the main camera, and that a second
 * PersistentUI object is destroyed within a frame while the first remains.
 */
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests : World
    {
        [Fact]
        public void FirstScene_PersistentUIFollowsTheMainCameraAndStaysSingle()
        {
            Start.Boot();
            Input("frames 2");

            var canvas = GameObject.Find("PersistentUI").GetComponent<Canvas>();
            Assert.Same(Camera.main, canvas.worldCamera);

            var copy = new GameObject("PersistentUI copy");
            copy.tag = "PersistentUI";
            copy.AddComponent<PersistentUI>();
            Input("frames 1");
            // Unity's == reports a destroyed object as null.
            Assert.True(copy == null);
            Assert.True(canvas != null);
        }
    }
}
