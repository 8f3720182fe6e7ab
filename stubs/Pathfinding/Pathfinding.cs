// Stand-in for the A* Pathfinding Project (namespace Pathfinding). src imports the namespace but uses none of
// its types; this empty marker class only makes the namespace exist.
namespace Pathfinding
{
    public static class PathfindingNamespace
    {
    }
}
