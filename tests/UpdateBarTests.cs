using UnityEngine;
using Xunit;

namespace Tests
{
    public class UpdateBarTests : World
    {
        [Fact]
        public void UpdateSize_ShrinksSmoothlyAndFlashesWhiteOnce()
        {
            var bar = new GameObject("HealthBar");
                        bar.AddComponent<SpriteRenderer>().color = Color.red;
            var update = bar.AddComponent<UpdateBar>();
            Input("frames 1");

            update.UpdateSize(0.5f);
            Assert.Equal(Color.white, bar.GetComponent<SpriteRenderer>().color);
            Input("frames 6");
            float partWay = bar.transform.localScale.x;
            Assert.InRange(partWay, 0.51f, 0.99f);

            Input("frames 180");
            Assert.Equal(0.5f, bar.transform.localScale.x, 2);
            Assert.Equal(Color.red, bar.GetComponent<SpriteRenderer>().color);
        }
    }
}
