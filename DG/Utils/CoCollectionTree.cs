using System.Collections.Generic;

namespace DG.Utils {
    /// <summary>
    /// Lines kept both as a flat list, in the order they were added (read by position), and as a
    /// tree under an empty Root node (a line under another line, such as a kit part under its kit).
    /// A parent is named by a number: the DetailID of a line in the list, or else the 1-based
    /// position of a line that has no DetailID yet; 0 or less, or no such line, means the Root.
    /// </summary>
    public class CoCollectionTree<T> where T : ICoTreeCollectable {
        private readonly List<CoCollectionTreeNode<T>> _nodes = new List<CoCollectionTreeNode<T>>();

        public CoCollectionTree() {
            Root = new CoCollectionTreeNode<T>(this, default(T));
        }

        public CoCollectionTreeNode<T> Root { get; private set; }
        public int Count => _nodes.Count;
        public T this[int i] => _nodes[i].oData;
        public CoCollectionTreeNode<T> get_Node(int i) => _nodes[i];
        internal int IndexOf(CoCollectionTreeNode<T> node) => _nodes.IndexOf(node);

        /// <summary>Adds the line at the end of the list and under the parent that lParentID names.</summary>
        public void Add(T obj, int lParentID) {
            CoCollectionTreeNode<T> node = new CoCollectionTreeNode<T>(this, obj);
            _nodes.Add(node);
            Move(node, FindParent(lParentID, node));
        }

        /// <summary>Moves the line at position lIndex, with its children, under the parent that lParentID names.</summary>
        public void AssignParentByIndex(int lIndex, int lParentID) {
            CoCollectionTreeNode<T> node = _nodes[lIndex];
            Move(node, FindParent(lParentID, node));
        }

        /// <summary>Moves the node, with its children, under oParent (the Root when null).</summary>
        public void AssignParent(CoCollectionTreeNode<T> node, ref CoCollectionTreeNode<T> oParent) {
            if (oParent == null) oParent = Root;
            Move(node, oParent);
        }

        /// <summary>Moves each line that sits under the Root but names a parent back under that parent.</summary>
        public void ReuniteChildrenWithParents() {
            foreach (CoCollectionTreeNode<T> node in _nodes.ToArray())
                if (node.oParent == Root && node.oData.ParentID > 0)
                    Move(node, FindParent(node.oData.ParentID, node));
        }

        /// <summary>
        /// Numbers SortOrder 1, 2, 3... through the tree below root (the Root when null), parents
        /// before their children, so that sorting siblings by it gives back their order.
        /// </summary>
        public void SetRelationalSortOrder(ref CoCollectionTreeNode<T> root) {
            if (root == null) root = Root;
            int n = 0;
            Number(root, ref n);
        }

        private static void Number(CoCollectionTreeNode<T> node, ref int n) {
            for (int i = 0; i < node.oChildren.Count; i++) {
                node.oChildren[i].oData.SortOrder = ++n;
                Number(node.oChildren[i], ref n);
            }
        }

        /// <summary>Takes the line out of the list and the tree; its children move under the Root.</summary>
        public void YankNode(int lIndex) {
            CoCollectionTreeNode<T> node = _nodes[lIndex];
            Detach(node);
            _nodes.RemoveAt(lIndex);
            while (node.oChildren.Count > 0) Move(node.oChildren[0], Root);
        }

        /// <summary>Takes the line out of the list and the tree; its children take its place under its parent.</summary>
        public void Remove(int lIndex) {
            CoCollectionTreeNode<T> node = _nodes[lIndex];
            CoCollectionTreeNode<T> parent = node.oParent ?? Root;
            int at = parent.oChildren.IndexOf(node);
            Detach(node);
            _nodes.RemoveAt(lIndex);
            while (node.oChildren.Count > 0) {
                CoCollectionTreeNode<T> child = node.oChildren[0];
                node.oChildren.Remove(0);
                child.oParent = parent;
                parent.oChildren.Insert(child, at < 0 ? parent.oChildren.Count : at++);
            }
        }

        public void Clear() {
            _nodes.Clear();
            Root = new CoCollectionTreeNode<T>(this, default(T));
        }

        private CoCollectionTreeNode<T> FindParent(int lParentID, CoCollectionTreeNode<T> node) {
            if (lParentID <= 0) return Root;
            foreach (CoCollectionTreeNode<T> n in _nodes)
                if (n != node && n.oData.DetailID == lParentID) return n;
            // Lines not saved yet have no DetailID; then the number is the parent's position.
            if (lParentID <= _nodes.Count && _nodes[lParentID - 1] != node && _nodes[lParentID - 1].oData.DetailID <= 0)
                return _nodes[lParentID - 1];
            return Root;
        }

        // A node is never put under itself or its own descendants.
        private void Move(CoCollectionTreeNode<T> node, CoCollectionTreeNode<T> parent) {
            for (CoCollectionTreeNode<T> p = parent; p != null; p = p.oParent)
                if (p == node) return;
            Detach(node);
            parent.oChildren.Add(node);
            node.oParent = parent;
        }

        private static void Detach(CoCollectionTreeNode<T> node) {
            if (node.oParent == null) return;
            int i = node.oParent.oChildren.IndexOf(node);
            if (i >= 0) node.oParent.oChildren.Remove(i);
            node.oParent = null;
        }
    }

    /// <summary>One line of a CoCollectionTree: its data, its parent and its children.</summary>
    public class CoCollectionTreeNode<T> where T : ICoTreeCollectable {
        private readonly CoCollectionTree<T> _tree;

        internal CoCollectionTreeNode(CoCollectionTree<T> tree, T data) {
            _tree = tree;
            oData = data;
        }

        public T oData;
        public CoCollectionTreeNode<T> oParent;
        public CoCollectionTreeNodes<T> oChildren = new CoCollectionTreeNodes<T>();

        /// <summary>The node's position in the tree's flat list (-1 for the Root or a removed node).</summary>
        public int Index => _tree.IndexOf(this);
    }

    /// <summary>The ordered children of a tree node.</summary>
    public class CoCollectionTreeNodes<T> where T : ICoTreeCollectable {
        private readonly List<CoCollectionTreeNode<T>> _nodes = new List<CoCollectionTreeNode<T>>();

        public int Count => _nodes.Count;
        public CoCollectionTreeNode<T> this[int i] => _nodes[i];
        public void Add(CoCollectionTreeNode<T> node) => _nodes.Add(node);
        public void Insert(CoCollectionTreeNode<T> node, int i) => _nodes.Insert(i, node);
        public void Remove(int i) => _nodes.RemoveAt(i);
        internal int IndexOf(CoCollectionTreeNode<T> node) => _nodes.IndexOf(node);
    }
}
