/*
 * Keeps points in an unbalanced point quadtree, where each node splits the plane at its own
 * coordinates into four child quadrants chosen by Quadrant. Insert walks down from the root to the
 * first empty slot, so the tree's shape depends on insertion order. Query walks the tree with an
 * explicit stack, skips quadrants that cannot meet the rectangle, and appends matches to a shared
 * list. That list builds up across queries until Clean replaces it.
 */
using System.Collections.Generic;

namespace GeostatisticalServices.Geometry
{
    /// <summary>
    /// Point quadtree over the XY plane; Query collects the points that lie in a rectangle.
    /// </summary>
    public class QuadTree
    {
        private class Node
        {
            public double X, Y;
            public Kpoint Value;
            public Node[] Children = new Node[4]; // SW, SE, NW, NE

            public Node(double x, double y, Kpoint value)
            {
                this.X = x;
                this.Y = y;
                this.Value = value;
            }
        }

        private Node root;
        /// <summary>
        /// Query only ever appends here, so a second query adds to the points of the first.
        /// </summary>
        private List<Kpoint> data = new List<Kpoint>(); //Points collected by Query

        private static int Quadrant(Node h, double x, double y)
        {
            // West gives 0 and east 1, and north adds 2; ties go east or north. Example: for a
            // node at (5,5), the point (5,3) gives 1 + 0 = 1, the SE quadrant.
            return (x < h.X ? 0 : 1) + (y < h.Y ? 0 : 2);
        }

        public void Insert(double x, double y, Kpoint value)
        {
            Node node = new Node(x, y, value);
            if (root == null)
            {
                root = node;
                return;
            }
            Node h = root;
            int q = Quadrant(h, x, y);
            // A point with the same coordinates as a node lands in that node's NE child, so
            // repeated duplicates form a chain down the NE side.
            while (h.Children[q] != null)
            {
                h = h.Children[q];
                q = Quadrant(h, x, y);
            }
            h.Children[q] = node;
        }

        /// <summary>
        /// Add to the collected points every point inside the rectangle (bounds included)
        /// </summary>
        public void Query(Interval2D rect)
        {
            Stack<Node> stack = new Stack<Node>();
            if (root != null) stack.Push(root);
            while (stack.Count > 0)
            {
                Node h = stack.Pop();
                if (rect.Contains(h.X, h.Y)) data.Add(h.Value);
                // West children hold x < h.X and east children hold x >= h.X, matching Quadrant's
                // tie rule.
                bool west = rect.IntervalX.Low < h.X;
                bool east = rect.IntervalX.High >= h.X;
                bool south = rect.IntervalY.Low < h.Y;
                bool north = rect.IntervalY.High >= h.Y;
                if (west && south && h.Children[0] != null) stack.Push(h.Children[0]);
                if (east && south && h.Children[1] != null) stack.Push(h.Children[1]);
                if (west && north && h.Children[2] != null) stack.Push(h.Children[2]);
                if (east && north && h.Children[3] != null) stack.Push(h.Children[3]);
            }
        }

        /// <summary>
        /// Returns the live list, which later queries keep appending to.
        /// </summary>
        public List<Kpoint> GetData()
        {
            return data;
        }

        public void Clean()
        {
            // Swaps in a new list rather than clearing, so a list already returned by GetData
            // keeps its contents.
            data = new List<Kpoint>();
        }
    }
}
