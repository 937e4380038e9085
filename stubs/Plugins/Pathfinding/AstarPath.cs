// Stands in for the A* Pathfinding Project package's AstarPath component and Pathfinding.AstarData (graphs, scanning, work items, graph updates, graph serialization).
using System;
using System.Collections.Generic;
using System.IO;
using Pathfinding;
using Pathfinding.Serialization;
using UnityEngine;

/// <summary>
/// The scene's pathfinding component. Awake makes it AstarPath.active. Work items and graph updates are queued and run
/// in order on the main thread in its Update (at once when the player loop is not running), and before a scan.
/// </summary>
public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data;

    private readonly object _queueLock = new object();
    private readonly Queue<Action> _workItems = new Queue<Action>();
    private readonly Queue<GraphUpdateObject> _graphUpdates = new Queue<GraphUpdateObject>();

    public AstarPath()
    {
        data = new AstarData(this);
    }

    /// <summary>Read under the data lock, so a caller never sees the graphs while another thread has them swapped out.</summary>
    public NavGraph[] graphs { get { lock (data) return data.graphs; } }

    public bool isScanning { get; private set; }

    private void Awake()
    {
        active = this;
    }

    private void Update()
    {
        FlushGraphUpdates();
    }

    private void OnDestroy()
    {
        if (active == this) active = null;
        data.ClearGraphs();
    }

    /// <summary>Queues a callback that may change the graphs; it runs on the next Update, flush or scan.</summary>
    public void AddWorkItem(Action callback)
    {
        lock (_queueLock) _workItems.Enqueue(callback);
        if (!Application.isPlaying) FlushWorkItems();
    }

    /// <summary>Runs the queued work items in order, including items they queue; a failing item is logged.</summary>
    public void FlushWorkItems()
    {
        while (true)
        {
            Action item;
            lock (_queueLock)
            {
                if (_workItems.Count == 0) return;
                item = _workItems.Dequeue();
            }
            try
            {
                item();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void UpdateGraphs(Bounds bounds) => UpdateGraphs(new GraphUpdateObject(bounds));

    /// <summary>Queues a graph update; it is applied to every graph's nodes inside its bounds on the next Update or flush.</summary>
    public void UpdateGraphs(GraphUpdateObject ob)
    {
        lock (_queueLock) _graphUpdates.Enqueue(ob);
        if (!Application.isPlaying) FlushGraphUpdates();
    }

    public void FlushGraphUpdates()
    {
        FlushWorkItems();
        while (true)
        {
            GraphUpdateObject ob;
            lock (_queueLock)
            {
                if (_graphUpdates.Count == 0) return;
                ob = _graphUpdates.Dequeue();
            }
            foreach (NavGraph graph in graphs)
            {
                graph?.UpdateAreaCall(ob);
            }
        }
    }

    public void Scan(NavGraph graphToScan) => Scan(new[] { graphToScan });

    public void Scan(NavGraph[] graphsToScan = null)
    {
        foreach (Progress _ in ScanAsync(graphsToScan))
        {
        }
    }

    public IEnumerable<Progress> ScanAsync(NavGraph graphToScan) => ScanAsync(new[] { graphToScan });

    /// <summary>Scans the graphs (all when null) step by step; the caller drives it, e.g. one step per frame.</summary>
    public IEnumerable<Progress> ScanAsync(NavGraph[] graphsToScan = null)
    {
        graphsToScan ??= graphs;
        isScanning = true;
        try
        {
            yield return new Progress(0.05f, "Pre processing graphs");
            FlushWorkItems();
            for (int i = 0; i < graphsToScan.Length; i++)
            {
                NavGraph graph = graphsToScan[i];
                if (graph == null) continue;
                float min = 0.1f + 0.8f * i / graphsToScan.Length;
                float max = 0.1f + 0.8f * (i + 1) / graphsToScan.Length;
                foreach (Progress step in graph.ScanCall())
                {
                    yield return new Progress(Mathf.Lerp(min, max, step.progress),
                        "Scanning graph " + (i + 1) + " of " + graphsToScan.Length + " - " + step.description);
                }
            }
            yield return new Progress(0.95f, "Post processing graphs");
            FlushWorkItems();
        }
        finally
        {
            isScanning = false;
        }
        yield return new Progress(1, "Done");
    }
}

namespace Pathfinding
{
    /// <summary>The graphs of an AstarPath; their index in graphs is their graphIndex (removed graphs leave a null).</summary>
    public class AstarData
    {
        private const string Magic = "AstarStandIn1";
        private readonly AstarPath _active;

        public NavGraph[] graphs = new NavGraph[0];

        internal AstarData(AstarPath active)
        {
            _active = active;
        }

        public NavGraph AddGraph(Type type)
        {
            if (type == null || !typeof(NavGraph).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("Not a graph type: " + type);
            }
            var graph = (NavGraph)Activator.CreateInstance(type);
            AddGraph(graph);
            return graph;
        }

        private void AddGraph(NavGraph graph)
        {
            lock (this)
            {
                int index = Array.IndexOf(graphs, null);
                if (index < 0)
                {
                    index = graphs.Length;
                    Array.Resize(ref graphs, index + 1);
                }
                graph.active = _active;
                graph.graphIndex = (uint)index;
                graphs[index] = graph;
            }
        }

        public bool RemoveGraph(NavGraph graph)
        {
            int index = Array.IndexOf(graphs, graph);
            if (graph == null || index < 0) return false;
            graph.DestroyCall();
            graphs[index] = null;
            return true;
        }

        public void ClearGraphs()
        {
            foreach (NavGraph graph in graphs.Clone() as NavGraph[]) RemoveGraph(graph);
            graphs = new NavGraph[0];
        }

        /// <summary>All graphs as bytes: type, public settings (JSON), nodes, then the links between nodes.</summary>
        public byte[] SerializeGraphs()
        {
            var saved = Array.FindAll(graphs, g => g != null);
            var ids = new Dictionary<GraphNode, int>();
            foreach (NavGraph graph in saved) graph.GetNodes(node => ids.Add(node, ids.Count));
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                var ctx = new GraphSerializationContext(writer, ids);
                writer.Write(Magic);
                writer.Write(saved.Length);
                foreach (NavGraph graph in saved)
                {
                    writer.Write(graph.GetType().AssemblyQualifiedName);
                    writer.Write(JsonUtility.ToJson(graph));
                    ctx.graphIndex = graph.graphIndex;
                    graph.SerializeExtraInfoCall(ctx);
                }
                foreach (NavGraph graph in saved) graph.GetNodes(node => node.SerializeReferences(ctx));
            }
            return stream.ToArray();
        }

        /// <summary>Adds the graphs in bytes to the current ones.</summary>
        public void DeserializeGraphsAdditive(byte[] bytes)
        {
            using var reader = new BinaryReader(new MemoryStream(bytes));
            if (reader.ReadString() != Magic) throw new InvalidDataException("Not serialized graphs");
            var loaded = new NavGraph[reader.ReadInt32()];
            var nodes = new List<GraphNode>();
            var ctx = new GraphSerializationContext(reader, nodes);
            for (int i = 0; i < loaded.Length; i++)
            {
                Type type = Type.GetType(reader.ReadString(), true);
                loaded[i] = (NavGraph)Activator.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(reader.ReadString(), loaded[i]);
                AddGraph(loaded[i]);
                ctx.graphIndex = loaded[i].graphIndex;
                loaded[i].DeserializeExtraInfoCall(ctx);
            }
            foreach (NavGraph graph in loaded) graph.GetNodes(nodes.Add);
            foreach (NavGraph graph in loaded) graph.GetNodes(node => node.DeserializeReferences(ctx));
            foreach (NavGraph graph in loaded)
            {
                ctx.graphIndex = graph.graphIndex;
                graph.PostDeserializationCall(ctx);
            }
        }
    }
}
