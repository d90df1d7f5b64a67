/*
 * Tests for a thread-safe object cache and for random values. The cache files objects under type,
 * id and parameters, keeps singletons apart, counts stores, hits and misses per type and notifies
 * a listener. Random values are parsed from expressions, drawn through seeded randomizers and
 * converted between degrees and radians.
 */
using System;
using Welnevan.ContentModelingFramework;
using Welnevan.ContentModelingFramework.Utils;
using Xunit;

namespace Welnevan.Tests
{
    public class CacheAndRandomTests
    {
        /// <summary>
        /// Counts add and find notifications; the test caches this listener itself and expects each
        /// count to reach 1.
        /// </summary>
        class Listener : ICacheListener
        {
            public int Added, Found;
            public void AddedToFuckingCache(IObjectCache cache, object product, string id, object parameters) { Added++; }
            public void FoundInFuckingCache(IObjectCache cache, object product, string id, object parameters) { Found++; }
            public void MissedInFuckingCache(IObjectCache cache, string id, object parameters) { }
        }

        [Fact]
        public void CacheStoresFindsRemovesAndCountsPerTypeIdAndParameters()
        {
            var cache = new ThreadSafeObjectCache();
            cache.Stats.Enabled = true;
            var listener = new Listener();

            // The key joins type, id and parameters, so the same id with parameters 2, or under
            // typeof(object), misses.
            cache.StoreObject(typeof(Listener), listener, "a", 1);
            Assert.Same(listener, cache.GetObject(typeof(Listener), "a", 1));
            Assert.Null(cache.GetObject(typeof(Listener), "a", 2));
            Assert.Null(cache.GetObject(typeof(object), "a", 1));
            // Storing an object under a type it is not an instance of throws ArgumentException.
            Assert.Throws<ArgumentException>(() => cache.StoreObject(typeof(string), listener, "b"));

            // Listener counts one store, one hit and one miss; the miss under typeof(object) is
            // counted for that other type.
            var stats = cache.Stats.GetTypeStats(typeof(Listener));
            Assert.Equal(1, stats.StoreCount);
            Assert.Equal(1, stats.HitCount);
            Assert.Equal(1, stats.MissCount);
            Assert.Equal(1, listener.Added);
            Assert.Equal(1, listener.Found);

            // Singletons live apart from id entries: Clear below removes "c" while GetSingleton
            // still returns the listener.
            cache.SetSingleton(typeof(Listener), listener);
            Assert.True(cache.RemoveObject(typeof(Listener), "a", 1));
            Assert.Null(cache.GetObject(typeof(Listener), "a", 1));
            cache.StoreObject(typeof(Listener), listener, "c");
            cache.Clear();
            Assert.Null(cache.GetObject(typeof(Listener), "c"));
            Assert.Same(listener, cache.GetSingleton(typeof(Listener)));
        }

        [Fact]
        public void RandomValuesParseDrawWithinBoundsAndRepeatPerSeed()
        {
            // "lrand(a, b)" gives a LocallyRandomValue, and a single-argument "grand(n)" gives the
            // range 0 to n; an unparsable argument or a plain number gives null.
            var local = RandomValue.FromExpression("lrand(2, 4)");
            Assert.IsType<LocallyRandomValue>(local);
            Assert.Equal(new RandomValue(0, 5), RandomValue.FromExpression("grand(5)"));
            Assert.Null(RandomValue.FromExpression("grand(1,x)"));
            Assert.Null(RandomValue.FromExpression("5"));

            // Two randomizers with the same seed string yield the same sequence, each value inside
            // [2, 4].
            var first = new ValueRandomizer("seed");
            var second = new ValueRandomizer("seed");
            for (int i = 0; i < 20; i++)
            {
                double value = first.GetDoubleValue(local);
                Assert.InRange(value, 2, 4);
                Assert.Equal(value, second.GetDoubleValue(local));
            }

            // ToRadian maps 180 to π and ToDegree maps it back; a local value keeps its type
            // through the conversion.
            var radians = new RandomValue(0, 180).ToRadian();
            Assert.Equal(System.Math.PI, radians.Max, 10);
            Assert.Equal(180, radians.ToDegree().Max, 10);
            Assert.IsType<LocallyRandomValue>(local.ToRadian());
        }
    }
}
