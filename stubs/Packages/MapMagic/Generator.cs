// Stand-in for MapMagic: a graph node whose inputs and outputs carry one object per tile.
using System.Collections.Generic;

namespace MapMagic
{
    public class Generator
    {
        public enum InoutType { Map, Objects }

        public class Input
        {
            public Output link;

            /// <summary>
            /// Name and type are dropped here, so an input keeps only its link, whereas the real
            /// MapMagic input stores both.
            /// </summary>
            public Input(string name, InoutType type) { }
            public void Link(Output output) { link = output; }
            public object GetObject(Chunk tile) { return link == null ? null : link.GetObject(tile); }
            public void DrawIcon(Layout layout) { }
        }

        public class Output
        {
            Dictionary<Chunk, object> objects = new Dictionary<Chunk, object>();

            public Output(string name, InoutType type) { }
            public void SetObject(Chunk tile, object obj) { objects[tile] = obj; }
            public object GetObject(Chunk tile) { object obj; objects.TryGetValue(tile, out obj); return obj; }
            public void DrawIcon(Layout layout) { }
        }

        public bool enabled = true;
        public Layout layout = new Layout();

        public virtual IEnumerable<Input> Inputs() { yield break; }
        public virtual IEnumerable<Output> Outputs() { yield break; }
        public virtual void Generate(Chunk tile, Biome biome = null) { }
        public virtual void OnGUI() { }
    }
}
