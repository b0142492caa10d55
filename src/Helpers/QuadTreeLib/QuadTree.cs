/*
 * A region quad tree over objects with rectangular bounds; the map inserts its zone shapes into
 * it. Each node covers a rectangle and keeps the objects that fit in it but in none of its four
 * quarters. A leaf splits into quarters when it holds more than maxObjectsPerLeaf objects, as long
 * as a quarter is still at least minLeafSize. The root starts as one minLeafSize cell on the grid
 * of that size and doubles towards objects outside it. Directions as on the map: X grows east, Y
 * grows north.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DorneNor.Shared.Helpers.QuadTreeLib
{
    public class QuadTree<T> where T : class, IQuadObject
    {
        private class Node
        {
            public RectangleF Bounds;
            public List<T> Objects = new List<T>();
            /// <summary>Indexed by Direction; null while the node is a leaf.</summary>
            public Node[] Children;

            public Node(RectangleF bounds)
            {
                Bounds = bounds;
            }
        }

        private readonly SizeF minLeafSize;
        private readonly int maxObjectsPerLeaf;
        private Node root;

        /// <param name="sort">Whether a query would return the objects in insertion order; nothing queries the tree.</param>
        public QuadTree(SizeF minLeafSize, int maxObjectsPerLeaf, bool sort)
        {
            this.minLeafSize = minLeafSize;
            this.maxObjectsPerLeaf = maxObjectsPerLeaf;
        }

        public void Insert(T item)
        {
            RectangleF bounds = item.Bounds;
            if (root == null)
            {
                float x = (float)Math.Floor(bounds.X / minLeafSize.Width) * minLeafSize.Width;
                float y = (float)Math.Floor(bounds.Y / minLeafSize.Height) * minLeafSize.Height;
                root = new Node(new RectangleF(x, y, minLeafSize.Width, minLeafSize.Height));
            }
            while (!root.Bounds.Contains(bounds))
            {
                GrowTowards(bounds);
            }

            Node node = root;
            Node child;
            while ((child = ChildContaining(node, bounds)) != null)
            {
                node = child;
            }
            node.Objects.Add(item);
            SplitIfFull(node);
        }

        /// <summary>
        /// Doubles the root towards the bounds; the old root becomes the quarter on the far side.
        /// </summary>
        private void GrowTowards(RectangleF bounds)
        {
            RectangleF old = root.Bounds;
            bool west = bounds.Left < old.Left;
            bool south = bounds.Top < old.Top;
            RectangleF grown = new RectangleF(west ? old.X - old.Width : old.X, south ? old.Y - old.Height : old.Y, old.Width * 2, old.Height * 2);

            Node newRoot = new Node(grown);
            CreateChildren(newRoot);
            Direction oldQuarter = south ? (west ? Direction.NE : Direction.NW) : (west ? Direction.SE : Direction.SW);
            newRoot.Children[(int)oldQuarter] = root;
            root = newRoot;
        }

        private void SplitIfFull(Node node)
        {
            if (node.Children != null || node.Objects.Count <= maxObjectsPerLeaf ||
                node.Bounds.Width / 2 < minLeafSize.Width || node.Bounds.Height / 2 < minLeafSize.Height)
            {
                return;
            }

            CreateChildren(node);
            List<T> objects = node.Objects;
            node.Objects = new List<T>();
            foreach (T item in objects)
            {
                (ChildContaining(node, item.Bounds) ?? node).Objects.Add(item);
            }
            foreach (Node child in node.Children)
            {
                SplitIfFull(child);
            }
        }

        private static void CreateChildren(Node node)
        {
            RectangleF r = node.Bounds;
            float halfWidth = r.Width / 2;
            float halfHeight = r.Height / 2;
            node.Children = new Node[4];
            foreach (Direction direction in Enum.GetValues(typeof(Direction)))
            {
                bool east = direction == Direction.NE || direction == Direction.SE;
                bool north = direction == Direction.NW || direction == Direction.NE;
                node.Children[(int)direction] = new Node(new RectangleF(east ? r.X + halfWidth : r.X, north ? r.Y + halfHeight : r.Y, halfWidth, halfHeight));
            }
        }

        private static Node ChildContaining(Node node, RectangleF bounds)
        {
            if (node.Children != null)
            {
                foreach (Node child in node.Children)
                {
                    if (child.Bounds.Contains(bounds))
                    {
                        return child;
                    }
                }
            }
            return null;
        }
    }
}
