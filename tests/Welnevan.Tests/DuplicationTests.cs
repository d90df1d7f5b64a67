/*
 * Tests that duplicating object graphs gives one copy per original, keeping cycles and shared
 * links, and that a context remembers its copies across later lists, arrays and dictionaries. A
 * managed context also files each copy in a cache under its id and keeps it filed when the id
 * changes.
 */
using System.Collections.Generic;
using Welnevan.AppFwExt;
using Welnevan.ContentModelingFramework;
using Xunit;

namespace Welnevan.Tests
{
    public class DuplicationTests
    {
        static Node NewNode(Library library, string id)
        {
            // Creates a Node without running its initialization; Node must already be registered
            // with the library.
            var node = CMFUtils.CreateUninitialized<Node>(library);
            node.Id = id;
            return node;
        }

        [Fact]
        public void SharedAndCyclicGraphsGetOneCopyPerOriginal()
        {
            var library = new Library();
            library.Register(typeof(Node));
            var a = NewNode(library, "a");
            var b = NewNode(library, "b");
            var c = NewNode(library, "c");
            // a and b point at each other and both share c, giving a cycle plus a shared target.
            a.Next = b;
            b.Next = a;
            a.Shared = c;
            b.Shared = c;

            var ctx = new DuplicationContext(library);
            // The copy must be new and carry the id, its cycle must close on the copy itself, and
            // both copies must share a single copy of c.
            var copy = ctx.Duplicate(a);
            Assert.NotSame(a, copy);
            Assert.Equal("a", copy.Id);
            Assert.NotSame(b, copy.Next);
            Assert.Same(copy, copy.Next.Next);
            Assert.NotSame(c, copy.Shared);
            Assert.Same(copy.Shared, copy.Next.Shared);
            Assert.True(CMFUtils.IsProxy(copy));

            // The same context reuses earlier copies: a listed twice maps to one copy, and c and b
            // map to the copies made above.
            var list = new List<Node> { a, b, a };
            var listCopy = ctx.Duplicate(list);
            Assert.Same(copy, listCopy[0]);
            Assert.Same(listCopy[0], listCopy[2]);
            var array = ctx.Duplicate(new[] { c });
            Assert.Same(copy.Shared, array[0]);
            var dictionary = ctx.Duplicate(new Dictionary<string, Node> { { "x", b } });
            Assert.Same(copy.Next, dictionary["x"]);
            // The copied dictionaries keep their comparer, so "X" still finds the entry stored as
            // "x".
            Assert.Same(copy.Next, ctx.Duplicate(new Dictionary<string, Node>(System.StringComparer.OrdinalIgnoreCase) { { "x", b } })["X"]);
            Assert.Same(copy.Next, ctx.Duplicate(new SortedDictionary<string, Node>(System.StringComparer.OrdinalIgnoreCase) { { "x", b } })["X"]);
            // The static DuplicateSingle copies an int array to equal values.
            Assert.Equal(new[] { 1, 2 }, DuplicationContext.DuplicateSingle(new[] { 1, 2 }));
        }

        [Fact]
        public void ManagedDuplicationContextFindsCopiesByTheirId()
        {
            var library = new Library();
            library.Register(typeof(Node));
            var a = NewNode(library, "a");
            a.Next = NewNode(library, "b");

            var cache = new BasicObjectCache();
            // Each copy is stored in the cache under its id, so a new context on the same cache
            // returns the existing copy instead of making another.
            var ctx = new ManagedDuplicationContext(library, cache);
            var copy = ctx.Duplicate(a);
            Assert.Same(copy, cache.GetObject(typeof(Node), "a"));
            Assert.Same(copy.Next, ctx.GetObject(typeof(Node), "b"));
            Assert.Same(copy, new ManagedDuplicationContext(library, cache).Duplicate(a));

            // Changing the copy's id re-files it: it is found under "moved" and no longer under
            // "a".
            copy.Id = "moved";
            Assert.Same(copy, cache.GetObject(typeof(Node), "moved"));
            Assert.Null(cache.GetObject(typeof(Node), "a"));
        }
    }
}
