/*
 * Contract for deciding whether two path nodes count as equal.
 */
using System.Runtime;
using BlockEngine.AI;
using BlockEngine;

namespace BlockEngine.AI
{
    public interface INodeComparer
    {
        bool Equals(PathNode n1, PathNode n2);
    }
}
