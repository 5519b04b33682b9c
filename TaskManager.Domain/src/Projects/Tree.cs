/*
 * Generic tree of ids with sort orders. Each node knows its parent and returns its children sorted
 * by SortOrder.
 */
namespace TaskManager.Domain.Projects
{
    public class Tree<T>
    {
        public Tree(T rootId, int rootSortOrder)
        {
            this.Root = new TreeNode<T>(null, rootId, rootSortOrder);
        }

        public TreeNode<T> Root { get; }

        /// <summary>
        /// Walks breadth-first from the root, and each parent's children come in SortOrder.
        /// </summary>
        public IReadOnlyList<TreeNode<T>> GetAllNodes()
        {
            var nodes = new List<TreeNode<T>>();
            var queue = new Queue<TreeNode<T>>();
            queue.Enqueue(Root);
            while(queue.TryDequeue(out var node))
            {
                nodes.Add(node);
                foreach (var child in node.Children)
                    queue.Enqueue(child);
            }
            return nodes;
        }
    }
    
    public class TreeNode<T>
    {
        private readonly List<TreeNode<T>> _children;

        public TreeNode(TreeNode<T>? parent, T id, int sortOrder)
        {
            this.Parent = parent;
            this.Id = id;
            this.SortOrder = sortOrder;
            this._children = new();
        }

        public T Id { get; }
        public int SortOrder { get; }
        public TreeNode<T>? Parent { get; }
        /// <summary>
        /// Sorting happens on every read and keeps ties in insertion order, so children added with
        /// orders 5, 1, 1 come back as the first 1, the second 1, then 5.
        /// </summary>
        public IEnumerable<TreeNode<T>> Children => _children.OrderBy(x => x.SortOrder);

        /// <summary>
        /// Creates the child with this node as its parent, and a node's parent cannot change after
        /// construction.
        /// </summary>
        public TreeNode<T> AddChild(T id, int sortOrder)
        {
            var node = new TreeNode<T>(this, id, sortOrder);
            this._children.Add(node);
            return node;
        }
    }
}
