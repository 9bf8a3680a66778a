using UnityEngine;
using Xunit;

namespace CardCrawl.Tests
{
    public class EngineTests : Device
    {
        [Fact]
        public void RemoveAfterTimeDestroysItsObjectOnSimulatedTime()
        {
            var prefab = (GameObject)Resources.Load("floater");
            prefab.GetComponent<removeAfterTime>().timeToRemove = 1f;
            var floater = (GameObject)Object.Instantiate(prefab);

            EngineLoop.Run(0.9f);
            Assert.True(floater);
            EngineLoop.Run(0.2f);
            Assert.False(floater);
            Assert.True(floater == null);
        }
    }
}
