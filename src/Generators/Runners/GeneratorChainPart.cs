using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Generators.Interfaces;

namespace MapOperator.Runtime.Generators.Runners
{
    /// <summary>
    /// A node of the generator graph: one generator with the parts it waits for (parents) and the
    /// parts that wait for it (children). Generate runs the generator once, after all parents.
    /// </summary>
    public class GeneratorChainPart
    {
        private readonly List<GeneratorChainPart> _parents = new List<GeneratorChainPart>();
        private readonly List<GeneratorChainPart> _children = new List<GeneratorChainPart>();
        private readonly object _sync = new object();
        private Task _generateTask;

        public GeneratorChainPart(Generator generator)
        {
            Generator = generator ?? throw new ArgumentNullException(nameof(generator));
        }

        public Generator Generator { get; }

        /// <summary>
        /// True when nothing has to run before this part.
        /// </summary>
        public bool IsRootChain => _parents.Count == 0;

        /// <summary>
        /// Links both ways: the child gets this part as a parent. A link that would close a loop
        /// is refused, since every part of a loop would wait for itself forever.
        /// </summary>
        public void AddChild(GeneratorChainPart child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (_children.Contains(child)) return;

            if (child == this || child.IsAncestorOf(this))
            {
                throw new InvalidOperationException(
                    $"Generator dependencies loop: {child.Generator.GetType().FullName} would have to run before itself " +
                    $"(linking {Generator.GetType().FullName} to it)");
            }

            _children.Add(child);
            child._parents.Add(this);
        }

        public IEnumerable<GeneratorChainPart> GetChildren()
        {
            return _children;
        }

        public IEnumerable<GeneratorChainPart> GetParents()
        {
            return _parents;
        }

        /// <summary>
        /// Adds the descendants of this part to branches, one set per depth: a part goes to the
        /// set after the deepest of its parents met on the way down, so every set only holds
        /// parts whose parents below this part are in earlier sets.
        /// </summary>
        public void GetChildren(ref List<HashSet<GeneratorChainPart>> branches)
        {
            branches ??= new List<HashSet<GeneratorChainPart>>();

            var depths = new Dictionary<GeneratorChainPart, int>();
            SetDepths(this, 0, depths);

            foreach (var pair in depths)
            {
                if (pair.Key == this) continue;
                var index = pair.Value - 1;
                while (branches.Count <= index)
                {
                    branches.Add(new HashSet<GeneratorChainPart>());
                }

                branches[index].Add(pair.Key);
            }
        }

        private static void SetDepths(GeneratorChainPart part, int depth, Dictionary<GeneratorChainPart, int> depths)
        {
            if (depths.TryGetValue(part, out var known) && known >= depth) return;

            depths[part] = depth;
            foreach (var child in part._children)
            {
                SetDepths(child, depth + 1, depths);
            }
        }

        /// <summary>
        /// Removes the link between this part and the given parent, on both sides.
        /// </summary>
        public void UnlinkParent(GeneratorChainPart parent)
        {
            if (parent == null) return;
            _parents.Remove(parent);
            parent._children.Remove(this);
        }

        public bool AreParentsDone()
        {
            return _parents.All(p => p.Generator.IsDone);
        }

        /// <summary>
        /// Waits for every parent, then runs the generator. The task is made on the first call and
        /// returned by every later one, so a part shared by several children runs once.
        /// Continuations keep the caller's context: main-thread generators stay on the main thread.
        /// </summary>
        public Task Generate(CancellationToken token)
        {
            lock (_sync)
            {
                return _generateTask ??= GenerateAfterParents(token);
            }
        }

        private async Task GenerateAfterParents(CancellationToken token)
        {
            var parentTasks = _parents.Select(p => p.Generate(token)).ToArray();
            if (parentTasks.Length > 0)
            {
                await Task.WhenAll(parentTasks);
            }

            token.ThrowIfCancellationRequested();
            await Generator.RunAsync(token);
        }

        private bool IsAncestorOf(GeneratorChainPart part)
        {
            var visited = new HashSet<GeneratorChainPart>();
            var stack = new Stack<GeneratorChainPart>(_children);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current == part) return true;
                if (!visited.Add(current)) continue;
                foreach (var child in current._children)
                {
                    stack.Push(child);
                }
            }

            return false;
        }

        public override string ToString()
        {
            return $"{Generator.GetType().Name} ({_parents.Count} parents, {_children.Count} children)";
        }
    }
}
