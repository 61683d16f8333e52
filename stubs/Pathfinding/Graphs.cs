// Stand-ins for the A* Pathfinding Project's graphs: the open, flat level the seeker's paths run over (lying in the world's
// XZ plane), its nodes, and the lookup of a node's graph.
using Pathfinding.Util;

namespace Pathfinding
{
    public interface ITransformedGraph
    {
        GraphTransform transform { get; }
    }

    public class LevelGraph : ITransformedGraph
    {
        public static readonly LevelGraph Level = new LevelGraph();

        public GraphTransform transform => GraphTransform.identityTransform;
    }

    public class GraphNode
    {
        public readonly LevelGraph Graph;

        public GraphNode(LevelGraph graph)
        {
            Graph = graph;
        }
    }

    public static class AstarData
    {
        public static LevelGraph GetGraph(GraphNode node) => node.Graph;
    }
}
