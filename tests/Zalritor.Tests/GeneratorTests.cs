/*
 * Checks three terrain-generation pieces with small fixed inputs: the Watershed generator on a 64
 * x 64 height map holding one square hill, the simplex noise provider's range and seeding, and the
 * priority queue's order after updates and removals. Heights builds the map. Generate sets
 * Watershed's private start and end through reflection, feeds the map through a linked output and
 * runs it. The river test then repeats the A* search with an octile cost and checks the carved
 * path cell by cell.
 */
using System;
using System.Reflection;
using MapMagicExternalGenerators;
using Xunit;

namespace Zalritor.Tests
{
    public class GeneratorTests
    {
        // A low plain (0.005) with a high square hill (0.5) at local x, z in [20, 40), on a tile at (ox, oz).
        static MapMagic.Matrix Heights(int ox = 0, int oz = 0)
        {
            // The rect starts at (ox, oz), so cells are indexed in world coordinates, m[ox + x, oz
            // + z].
            var m = new MapMagic.Matrix(new MapMagic.CoordRect(ox, oz, 64, 64));
            for (int z = 0; z < 64; z++)
                for (int x = 0; x < 64; x++)
                    m[ox + x, oz + z] = InHill(x, z) ? 0.5f : 0.005f;
            return m;
        }

        static bool InHill(int x, int z) { return x >= 20 && x < 40 && z >= 20 && z < 40; }

        static int Octile(AStar.Point a, AStar.Point b)
        {
            int dx = Math.Abs(a.X - b.X), dy = Math.Abs(a.Y - b.Y);
            // Octile distance scaled by 10: diagonal steps cost 14 and straight steps 10. From (2,
            // 2) to (60, 60), dx = dy = 58, giving 14 x 58 = 812.
            return dx > dy ? 14 * dy + 10 * (dx - dy) : 14 * dx + 10 * (dy - dx);
        }

        static void SetPrivate(object o, string name, object value)
        {
            // If no non-public instance field has that name, GetField returns null and SetValue
            // throws.
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        static Watershed Generate(MapMagic.Chunk tile, MapMagic.Matrix src)
        {
            var ws = new Watershed();
            // Start (2, 2) and end (60, 60) lie on the plain, on opposite corners of the hill.
            SetPrivate(ws, "start", new UnityEngine.Vector2(2, 2));
            SetPrivate(ws, "end", new UnityEngine.Vector2(60, 60));
            var feed = new MapMagic.Generator.Output("Height", MapMagic.Generator.InoutType.Map);
            // The map is stored as this tile's object on an output, and the input is linked to
            // that output; this is how Watershed reads heights in Generate.
            feed.SetObject(tile, src);
            ws.input.Link(feed);
            ws.Generate(tile);
            return ws;
        }

        [Fact]
        public void WatershedMarksSourcesEdgesAndCarvesRiverAlongPath()
        {
            // A terrain height of 200 is the scale the source level is divided by.
            MapMagic.MapMagic.instance = new MapMagic.MapMagic { terrainHeight = 200 };
            var src = Heights();
            var tile = new MapMagic.Chunk();
            var ws = Generate(tile, src);

            var dst = (MapMagic.Matrix)ws.output.GetObject(tile);
            var sources = (MapMagic.Matrix)ws.sourceOut.GetObject(tile);
            var rivers = (MapMagic.Matrix)ws.riverOut.GetObject(tile);
            // sourceLevel 2 / terrainHeight 200 = 0.01: only the hill is a source
            Assert.Equal(1f, sources[30, 30]);
            Assert.Equal(0f, sources[5, 5]);
            // Sobel response on the hill's border only
            Assert.True(rivers[20, 30] > 0);
            Assert.True(rivers[30, 39] > 0);
            Assert.Equal(0f, rivers[30, 30]);
            Assert.Equal(0f, rivers[62, 2]);

            // the same search Watershed runs: plain cells are walkable, the hill is not
            var grid = new AStar.Node[64, 64];
            for (int z = 0; z < 64; z++)
                for (int x = 0; x < 64; x++)
                    grid[x, z] = new AStar.Node(x, z, src[x, z] < src[10, 40] * 1.02f, src[x, z]);
            var path = new AStar(grid, Octile).FindPath(new AStar.Point(2, 2), new AStar.Point(60, 60));
            Assert.Equal(new AStar.Point(2, 2), path[0]);
            Assert.Equal(new AStar.Point(60, 60), path[path.Count - 1]);
            for (int i = 0; i < path.Count; i++)
            {
                Assert.False(InHill(path[i].X, path[i].Y));
                // Consecutive cells are one step apart in x, y or both, so the path never jumps.
                if (i > 0) Assert.Equal(1, Math.Max(Math.Abs(path[i].X - path[i - 1].X), Math.Abs(path[i].Y - path[i - 1].Y)));
                // every path cell is lowered by at least N = 0.0225
                Assert.True(dst[path[i].X, path[i].Y] <= src[path[i].X, path[i].Y] - 0.0225f + 1e-6f);
                Assert.Equal(1f, rivers[path[i].X, path[i].Y]);
            }
            // (62, 2) is off the path and keeps its height.
            Assert.Equal(src[62, 2], dst[62, 2]);
            // (30, 30) is inside the unwalkable hill, so FindPath returns an empty list.
            Assert.Empty(new AStar(grid, Octile).FindPath(new AStar.Point(2, 2), new AStar.Point(30, 30)));

            // the same hill on a tile at negative world coordinates gives the same river, shifted
            var far = new MapMagic.Chunk();
            // The tile at (-128, -64) is indexed from world cell (x - 128, z - 64), and every
            // height must match the first tile's height cell for cell.
            var shifted = (MapMagic.Matrix)Generate(far, Heights(-128, -64)).output.GetObject(far);
            for (int z = 0; z < 64; z++)
                for (int x = 0; x < 64; x++)
                    Assert.Equal(dst[x, z], shifted[x - 128, z - 64]);
        }

        [Fact]
        public void SimplexNoiseStaysInRangeAndFollowsTheSeed()
        {
            var a = new SimplexNoiseProvider(7);
            var b = new SimplexNoiseProvider(7);
            var c = new SimplexNoiseProvider(8);
            bool seedMatters = false;
            for (float x = -20; x < 20; x += 0.37f)
            {
                for (float y = -3; y < 3; y += 0.53f)
                {
                    // n1, n2 and n3 use the overloads taking two, three and four values.
                    float n1 = a.Generate(x, 0.5f), n2 = a.Generate(x, y, 0.3f), n3 = a.Generate(x, y, x * 0.5f - y, 0.7f);
                    foreach (float n in new[] { n1, n2, n3 }) Assert.InRange(n, -1f, 1f);
                    Assert.Equal(n1, b.Generate(x, 0.5f));
                    Assert.Equal(n2, b.Generate(x, y, 0.3f));
                    Assert.Equal(n3, b.Generate(x, y, x * 0.5f - y, 0.7f));
                    // One differing value anywhere is enough; matching values at some points are
                    // allowed.
                    if (n2 != c.Generate(x, y, 0.3f)) seedMatters = true;
                }
            }
            Assert.True(seedMatters);
        }

        class Item : IItem<Item>
        {
            public int Priority;
            public int Index { get; set; }
            public int CompareTo(Item other) { return Priority.CompareTo(other.Priority); }
        }

        [Fact]
        public void PriorityQueueDequeuesAscendingAfterUpdateAndRemove()
        {
            var queue = new PriorityQueue<Item>();
            var items = new Item[7];
            int[] priorities = { 5, 3, 8, 1, 9, 2, 7 };
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new Item { Priority = priorities[i] };
                queue.Enqueue(items[i]);
            }
            // Priorities 5, 3, 8, 1, 9, 2, 7 become 5, 3, 0, 6, 9, 2, 7 after the two updates;
            // removing the 9 leaves 0, 2, 3, 5, 6, 7 in order.
            items[2].Priority = 0; queue.Update(items[2]);
            items[3].Priority = 6; queue.Update(items[3]);
            queue.Remove(items[4]);

            Assert.Equal(0, queue.Peek().Priority);
            var order = new int[queue.Count];
            for (int i = 0; i < order.Length; i++) order[i] = queue.Dequeue().Priority;
            Assert.Equal(new[] { 0, 2, 3, 5, 6, 7 }, order);
            // An empty queue throws InvalidOperationException on both Dequeue and Peek.
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
            Assert.Throws<InvalidOperationException>(() => queue.Peek());

            // items taken out keep their old Index; they go back in while the queue is smaller
            foreach (var item in items) queue.Enqueue(item);
            Assert.Equal(0, queue.Dequeue().Priority);
            Assert.Equal(6, queue.Count);
        }
    }
}
