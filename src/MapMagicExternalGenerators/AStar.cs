/*
 * Finds paths with A* over a grid of Node objects the caller owns. FindPath writes its search
 * state (G, H, Parent, Open, Closed, Index) into those nodes and resets it at the start of each
 * search, so searches on one grid must not overlap. The open set is a PriorityQueue ordered by
 * Node.CompareTo. Closed nodes are never reopened. One Heuristics delegate gives both the cost of
 * a step between neighbours and the estimate to the goal.
 */
using System.Collections.Generic;

namespace MapMagicExternalGenerators
{
    /// <summary>
    /// A* over a grid of nodes (null cells are walls), moving to the 8 walkable neighbours; the
    /// heuristic gives both the step cost and the estimate to the end.
    /// </summary>
    public class AStar
    {
        /// <summary>
        /// Returns an integer cost between two points; FindPath calls it for single steps and for
        /// the remaining distance.
        /// </summary>
        public delegate int Heuristics(Point p1, Point p2);

        public struct Point : System.IEquatable<Point>
        {
            public int X;
            public int Y;

            public Point(int x, int y) { X = x; Y = y; }

            public bool Equals(Point other) { return X == other.X && Y == other.Y; }
            public override bool Equals(object obj) { return obj is Point && Equals((Point)obj); }
            public override int GetHashCode() { return X * 73856093 ^ Y * 19349663; }
        }

        public class Node : IItem<Node>
        {
            public int X;
            public int Y;
            public bool Walkable;
            public float Height;

            /// <summary>
            /// G is the cost from the start and H the estimate to the end; Open and Closed stand in
            /// for set lookups.
            /// </summary>
            public int G;
            public int H;
            public Node Parent;
            public bool Open;
            public bool Closed;

            public int Index { get; set; }

            public Node(int x, int y, bool walkable, float height)
            {
                X = x; Y = y; Walkable = walkable; Height = height;
            }

            public int CompareTo(Node other)
            {
                // Sorts by G + H and breaks ties on the lower H. (G 4, H 6) and (G 7, H 3) both
                // total 10, so the second comes first, as it is nearer the goal.
                int c = (G + H).CompareTo(other.G + other.H);
                return c != 0 ? c : H.CompareTo(other.H);
            }
        }

        private Node[,] grid;
        private Heuristics heuristics;

        public AStar(Node[,] grid, Heuristics heuristics)
        {
            this.grid = grid;
            this.heuristics = heuristics;
        }

        private Node At(int x, int y)
        {
            // Cells outside the grid come back null and count as walls, so edge cells need no
            // special case.
            if (x < 0 || y < 0 || x >= grid.GetLength(0) || y >= grid.GetLength(1)) return null;
            return grid[x, y];
        }

        /// <summary>
        /// The points from start to end, both included; empty when either is not a walkable cell
        /// or no way joins them.
        /// </summary>
        public List<Point> FindPath(Point start, Point end)
        {
            List<Point> path = new List<Point>();
            Node first = At(start.X, start.Y);
            Node last = At(end.X, end.Y);
            if (first == null || last == null || !first.Walkable || !last.Walkable) return path;

            // Every non-null node is cleared, so Parent links and flags from an earlier search
            // cannot leak into this one.
            foreach (Node n in grid)
            {
                if (n == null) continue;
                n.G = 0; n.H = 0; n.Parent = null; n.Open = false; n.Closed = false; n.Index = 0;
            }

            PriorityQueue<Node> open = new PriorityQueue<Node>();
            // The start keeps G 0, so its priority is its estimate alone.
            first.H = heuristics(start, end);
            first.Open = true;
            open.Enqueue(first);

            while (open.Count > 0)
            {
                Node cur = open.Dequeue();
                cur.Open = false;
                cur.Closed = true;
                // The goal is tested when it is dequeued, not when it is found, so a cheaper route
                // found later can still replace its parent.
                if (cur == last)
                {
                    // Parent links are followed from the end back to the start, then reversed;
                    // when start equals end the path holds that one point.
                    for (Node n = last; n != null; n = n.Parent) path.Add(new Point(n.X, n.Y));
                    path.Reverse();
                    return path;
                }

                Point curPoint = new Point(cur.X, cur.Y);
                for (int dy = -1; dy <= 1; dy++)
                {
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        // The eight cells around cur are tried, diagonals included; only the
                        // target cell's Walkable flag is checked.
                        if (dx == 0 && dy == 0) continue;
                        Node next = At(cur.X + dx, cur.Y + dy);
                        if (next == null || !next.Walkable || next.Closed) continue;

                        Point nextPoint = new Point(next.X, next.Y);
                        int g = cur.G + heuristics(curPoint, nextPoint);
                        // An open neighbour keeps its current parent unless this route is strictly
                        // cheaper.
                        if (next.Open && g >= next.G) continue;

                        next.G = g;
                        next.H = heuristics(nextPoint, end);
                        next.Parent = cur;
                        if (next.Open)
                        {
                            // G has dropped, so the node's place in the queue is updated instead
                            // of enqueuing it a second time.
                            open.Update(next);
                        }
                        else
                        {
                            next.Open = true;
                            open.Enqueue(next);
                        }
                    }
                }
            }
            // The queue ran empty without reaching the end, so the path is empty.
            return path;
        }
    }
}
