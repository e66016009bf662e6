using PeglinUI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MouseOverDetectorTests : World
    {
        [Fact]
        public void Pointer_EntersOnceWhileOverTheColliderAndExitsWhenItLeaves()
        {
            new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
            var relic = new GameObject("Relic");
            relic.AddComponent<BoxCollider2D>();
            var detector = relic.AddComponent<MouseOverDetector>();
            int entered = 0;
            int exited = 0;
            detector.OnMouseEntered += go => entered++;
            detector.OnMouseExited += go => exited++;

            Input("pointer 960 540");
            Input("frames 3");
            Assert.Equal(1, entered);
            Assert.Equal(0, exited);

            Input("pointer 10 10");
            Input("frames 1");
            Assert.Equal(1, exited);
        }
    }
}
