using System.Linq;
using Pathfinding;
using UnityEngine;

namespace MapOperator.Runtime.Navigation
{
    public static class AstarPathExtensions
    {
        /// <summary>
        /// The scene's AstarPath, made on a new GameObject when there is none. Call on the main
        /// thread.
        /// </summary>
        public static AstarPath GetActiveSafe()
        {
            if (AstarPath.active == null)
            {
                AstarPath.active = new GameObject("AstarPath").AddComponent<AstarPath>();
            }

            return AstarPath.active;
        }

        /// <summary>
        /// The first graph of type T, or null.
        /// </summary>
        public static T GetNavGraph<T>(this AstarPath astarPath) where T : NavGraph
        {
            return astarPath.data.graphs.OfType<T>().FirstOrDefault();
        }
    }
}
