/*
 * A region quad tree over objects with rectangular bounds, so that the map can find the items in
 * an area without testing every item. Each node covers a rectangle and keeps the objects that fit
 * in it but in none of its four quarters. A leaf splits into quarters when it holds more than
 * maxObjectsPerLeaf objects, as long as a quarter is still at least minLeafSize. The root starts
 * as one minLeafSize cell on the grid of that size and doubles towards objects outside it.
 * Directions as on the map: X grows east, Y grows north.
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
        private readonly bool sort;
        private readonly Dictionary<T, Node> nodeOfObject = new Dictionary<T, Node>();
        private readonly Dictionary<T, long> insertOrder = new Dictionary<T, long>();
        private long nextOrder;
        private Node root;

        /// <param name="sort">Whether Query returns the objects in the order they were inserted.</param>
        public QuadTree(SizeF minLeafSize, int maxObjectsPerLeaf, bool sort)
        {
            this.minLeafSize = new SizeF(minLeafSize.Width > 0 ? minLeafSize.Width : 1, minLeafSize.Height > 0 ? minLeafSize.Height : 1);
            this.maxObjectsPerLeaf = Math.Max(0, maxObjectsPerLeaf);
            this.sort = sort;
        }

        public int Count => nodeOfObject.Count;

        /// <summary>Adds the object; it is moved when it raises BoundsChanged.</summary>
        public void Insert(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (nodeOfObject.ContainsKey(item))
            {
                return;
            }

            Place(item);
            insertOrder[item] = nextOrder++;
            item.BoundsChanged += OnBoundsChanged;
        }

        public bool Remove(T item)
        {
            if (item == null || !Detach(item))
            {
                return false;
            }

            insertOrder.Remove(item);
            item.BoundsChanged -= OnBoundsChanged;
            return true;
        }

        /// <summary>The objects whose bounds overlap or touch the area.</summary>
        public List<T> Query(RectangleF area)
        {
            List<T> result = new List<T>();
            Collect(root, area, result);
            if (sort)
            {
                result.Sort((a, b) => insertOrder[a].CompareTo(insertOrder[b]));
            }
            return result;
        }

        private void Place(T item)
        {
            RectangleF bounds = item.Bounds;
            if (!float.IsFinite(bounds.X) || !float.IsFinite(bounds.Y) || !float.IsFinite(bounds.Width) || !float.IsFinite(bounds.Height)
                || bounds.Width < 0 || bounds.Height < 0)
            {
                throw new ArgumentException("The bounds must be finite and not negative.", nameof(item));
            }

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
            nodeOfObject[item] = node;
            SplitIfFull(node);
        }

        private bool Detach(T item)
        {
            if (!nodeOfObject.TryGetValue(item, out Node node))
            {
                return false;
            }

            node.Objects.Remove(item);
            nodeOfObject.Remove(item);
            return true;
        }

        private void OnBoundsChanged(object sender, EventArgs e)
        {
            T item = sender as T;
            if (item != null && Detach(item))
            {
                Place(item);
            }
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
                Node target = ChildContaining(node, item.Bounds) ?? node;
                target.Objects.Add(item);
                nodeOfObject[item] = target;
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

        private static void Collect(Node node, RectangleF area, List<T> result)
        {
            if (node == null || !Touches(node.Bounds, area))
            {
                return;
            }

            foreach (T item in node.Objects)
            {
                if (Touches(item.Bounds, area))
                {
                    result.Add(item);
                }
            }
            if (node.Children != null)
            {
                foreach (Node child in node.Children)
                {
                    Collect(child, area, result);
                }
            }
        }

        private static bool Touches(RectangleF a, RectangleF b)
        {
            return a.Left <= b.Right && b.Left <= a.Right && a.Top <= b.Bottom && b.Top <= a.Bottom;
        }
    }
}
