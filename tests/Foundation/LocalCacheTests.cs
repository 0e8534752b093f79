/*
 * Checks the local cache's contract. Adding a key again replaces its value, and reading a missing
 * key gives the type's default. Reading a value as the wrong type throws, and removing an absent
 * key throws nothing.
 */
using System;
using Torronix.Apis.Cache;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class LocalCacheTests
    {
        [Fact]
        public void AddReplacesGetReadsDefaultWhenMissingAndRemoveForgets()
        {
            ICache cache = new LocalCache();
            cache.AddItem("model", "FH16");
            cache.AddItem("model", "FM");
            cache.AddItem("count", 3);

            Assert.Equal("FM", cache.GetItem<string>("model"));
            Assert.Throws<InvalidCastException>(() => cache.GetItem<string>("count"));

            cache.RemoveItem("model");
            cache.RemoveItem("absent");
            Assert.Null(cache.GetItem<string>("model"));
            cache.Clear();
            // Clear empties the cache, so the int read falls back to 0.
            Assert.Equal(0, cache.GetItem<int>("count"));
        }
    }
}
