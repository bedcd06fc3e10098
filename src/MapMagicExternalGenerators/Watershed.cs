/*
 * Carves a river into a heightmap. Generate builds a tile-local grid of pathfinding nodes from the
 * input heights, finds a path between the GUI-set Start and End points, and lowers the terrain
 * along and beside that path. It also writes two extra maps: cells at or above the source level,
 * and the edges of that region with the path drawn in. Generate sets grid, width and height, and
 * GetNeighbors reads width and height, so GetNeighbors is only valid after Generate has run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MapMagicExternalGenerators
{
    [MapMagic.GeneratorMenu(menu = "External", name = "Watershed", disengageable = true)]
    [System.Serializable]
    public class Watershed : MapMagic.Generator
    {
        MapMagic.Matrix target;
        MapMagic.Matrix source;

        private AStar.Node[,] grid;
        private uint width;
        private uint height;

        public MapMagic.Generator.Input input = new MapMagic.Generator.Input ("Input", MapMagic.Generator.InoutType.Map);
        public MapMagic.Generator.Output output = new MapMagic.Generator.Output("Output", MapMagic.Generator.InoutType.Map);
        public MapMagic.Generator.Output riverOut = new MapMagic.Generator.Output("River", MapMagic.Generator.InoutType.Map);
        public MapMagic.Generator.Output sourceOut = new MapMagic.Generator.Output("River Source", MapMagic.Generator.InoutType.Map);


        /// <summary>
        /// W is the river width in cells and N is the depth carved into the normalized height. Only
        /// W and sourceLevel are editable; W is clamped in OnGUI.
        /// </summary>
        private int W = 4;
        private float N = 0.0225f;
        public float sourceLevel = 2.0f;
        private UnityEngine.Vector2 start = new UnityEngine.Vector2();
        private UnityEngine.Vector2 end = new UnityEngine.Vector2();

        public override IEnumerable<Input> Inputs()
        {
            yield return input;
        }

        public override IEnumerable<Output> Outputs()
        {
            yield return output;
            yield return sourceOut;
            yield return riverOut;
        }

        public override void Generate(MapMagic.Chunk tile, MapMagic.Biome biome = null)
        {
            MapMagic.Matrix src = (MapMagic.Matrix)input.GetObject(tile);
            if (tile.stop || !enabled || src == null) return;
            MapMagic.Matrix dst = new MapMagic.Matrix(src.rect);
            MapMagic.Matrix rivers = new MapMagic.Matrix(src.rect);
            MapMagic.Matrix sources = new MapMagic.Matrix(src.rect);

            MapMagic.Coord start = src.rect.Min;
            MapMagic.Coord end = src.rect.Max;

            // Converts the world-unit source level into the matrix's normalized range, e.g. 2 /
            // 200 = 0.01 for a terrain height of 200.
            float level = sourceLevel / MapMagic.MapMagic.instance.terrainHeight;

            // The grid is sized by the rect and indexed from rect.Min, so grid points, the sample
            // cell and the path are tile-local.
            grid = new AStar.Node[end.x - start.x, end.z - start.z];
            width = (uint)grid.GetLength(0);
            height = (uint)grid.GetLength(1);

            for (int z = start.z; z < end.z; z += 1)
            {
                for (int x = start.x; x < end.x; x += 1)
                {
                    // A node is walkable when its height is below 1.02 times the height of the
                    // cell at (10, 40) from rect.Min.
                    grid[x - start.x, z - start.z] = new AStar.Node(x - start.x, z - start.z, src[x, z] < src[start.x + 10, start.z + 40]*1.02f, src[x,z]); // we store the original height value in the node too for the river edge detection later
                    dst[x, z] = src[x, z]; // Copy heigthmap for later modification

                    // Every other cell keeps its default value, so sources is a mask of 1s and
                    // unset cells.
                    if (src[x, z] >= level) { sources[x,z] = 1; }
                }
            }

            // Edge Detection
            for (int z = start.z+1; z < end.z-2; z += 1)
            {
                for (int x = start.x+1; x < end.x-2; x += 1)
                {
                    // The Sobel responses of the source mask are non-zero only where the mask
                    // changes, so rivers marks the outline of the source region. The loop bounds
                    // skip a border at each edge.
                    float gh = ImageEdgeDetection.convolution(sources, x, z, ImageEdgeDetection.SobelFilterHorizontal);
                    float gv = ImageEdgeDetection.convolution(sources, x, z, ImageEdgeDetection.SobelFilterVertical);
                    float sum = Mathf.Abs(gh) + Mathf.Abs(gv);
                    rivers[x, z] = sum;
                }
            }

            // Pathfinding
            AStar astar = new AStar(grid, new AStar.Heuristics(CalculateTraversalCost));
            // this.start and this.end are the GUI-set Vector2 fields, not the locals holding the
            // rect corners, counted from rect.Min. Their y becomes the point's second coordinate,
            // which indexes z in the grid.
            var track = astar.FindPath(new AStar.Point((int)this.start.x, (int)this.start.y), new AStar.Point((int)this.end.x, (int)this.end.y));

            // Carve river bed
            carveRiverbed(track, ref dst);
            // Path cells are not in their own neighbour lists, so this loop gives the centre line
            // its full N drop. It also sets rivers to 1 there, overwriting any edge value.
            foreach (var point in track)
            {
                dst[point.X + start.x, point.Y + start.z] = dst[point.X + start.x, point.Y + start.z] - N;
                rivers[point.X + start.x, point.Y + start.z] = 1;
            }

            // Checked again so a generation cancelled during pathfinding publishes no outputs.
            if (tile.stop) return;

            output.SetObject(tile, dst);
            sourceOut.SetObject(tile, sources);
            riverOut.SetObject(tile, rivers);
        }


        public override void OnGUI()
        {
            layout.Par(20);
            input.DrawIcon(layout);
            output.DrawIcon(layout);
            
            layout.Par(20);
            sourceOut.DrawIcon(layout);
            
            layout.Par(20);
            riverOut.DrawIcon(layout);
            
            layout.Par(20);
            layout.Field(ref W, "Width", new Rect(), 2, 200000000);
            
            layout.Field(ref start, "Start", new Rect(), 0, 256);
            layout.Field(ref end, "End", new Rect(), 0, 256);

            layout.Field(ref sourceLevel, "River Source-Level", new Rect(), 0, 200000000);
        }

        /// <summary>
        /// Returns an octile distance scaled by 10: 14 per diagonal step and 10 per straight step.
        /// For example, (0,0) to (3,1) costs 14·1 + 10·2 = 34.
        /// </summary>
        private int CalculateTraversalCost(AStar.Point p1, AStar.Point p2)
        {
            int gCost = 0;

            int xDistance = System.Math.Abs(p2.X - p1.X);
            int yDistance = System.Math.Abs(p2.Y - p1.Y);
            if (xDistance > yDistance)
                gCost = 14 * yDistance + 10 * (xDistance - yDistance);
            else
                gCost = 14 * xDistance + 10 * (yDistance - xDistance);

            return gCost;
        }

        /// <summary>
        /// Lowers cells up to W/2 away along each axis from every path point, deepest nearest the
        /// path. Path coordinates are tile-local, so the rect offset is added to index dst. The
        /// carved list makes a cell shared by two path points be lowered only by the first.
        /// </summary>
        private void carveRiverbed(List<AStar.Point> path, ref MapMagic.Matrix dst)
        {
            List<AStar.Point> carved = new List<AStar.Point>();

            for (int i = 0; i < path.Count; i++)
            {
                var neighbors = GetNeighbors(path[i], W/2);
                foreach (var neighbor in neighbors)
                {
                    // ignore point if it's already been done, to try and improve results if the width of the river gets wide
                    if (carved.Contains(neighbor)) continue;

                    // get distance between current point and neighbor
                    int distx = System.Math.Abs(neighbor.X-path[i].X);
                    int distz = System.Math.Abs(neighbor.Y - path[i].Y);
                    float dist = distx + distz;

                    // load src height and add a couple units for the riverbed
                    float val = dst[neighbor.X + dst.rect.offset.x, neighbor.Y + dst.rect.offset.z] - N;
                    // The drop is N·sqrt((W−dist)/W). With W = 4, a cell at dist 1 drops about
                    // 0.866·N, and at dist 2 it drops about 0.707·N.
                    float output = val + N * (1 - Mathf.Sqrt((((W - dist) / W))));

                    dst[neighbor.X + dst.rect.offset.x, neighbor.Y + dst.rect.offset.z] = output;

                    carved.Add(neighbor);
                }
            }
        }

        /// <summary>
        /// Returns a cross, not a square: up to depth cells each way along X and along Y, clipped
        /// to the grid and excluding the waypoint itself. With depth 2 that is at most 8 points.
        /// </summary>
        public List<AStar.Point> GetNeighbors(AStar.Point waypoint, int depth = 1)
        {
            List<AStar.Point> neighbors = new List<AStar.Point>(); 

            // X axis
            for (int x = -depth; x <= depth; x += 1)
            {
                int posx = waypoint.X + x;
                if ( (posx >= 0 && posx < width) && (posx != waypoint.X) ) { neighbors.Add(new AStar.Point(posx, waypoint.Y)); }
            }

            // Y Axis
            for (int y = -depth; y <= depth; y += 1)
            {
                int posy = waypoint.Y + y;
                if ( (posy >= 0 && posy < height) && (posy != waypoint.Y) ) { neighbors.Add(new AStar.Point(waypoint.X, posy)); }
            }

            return neighbors;
        }
    }
}
