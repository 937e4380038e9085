/*
 * Grows one chain of connected tunnel roads out of a shared list, removing the roads it uses, and
 * records the chain's two free ends. The constructor takes the first road and extends the chain
 * backward from its FromNavNode and forward from its ToNavNode by following roads that share a
 * node. It then finds, for each end, the outer node and the road point next to it. Repeated
 * construction over one list therefore splits it into chains.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Navigation;

namespace MapOperator.Runtime.Generators.Navigation
{
    public class TunnelsChain
    {
        public readonly List<RoadData> Chain;
        public NavNode StartingNode { get; private set; }
        public NavNode EndingNode { get; private set; }

        public PointNode SecondNode { get; private set; }
        public PointNode SecondLastNode { get; private set; }

        public TunnelsChain(List<RoadData> tunnels)
        {
            // Requires a non-empty list; removing the first road changes the caller's list.
            RoadData roadData = tunnels[0];
            tunnels.RemoveAt(0);
            Chain = new List<RoadData>() { roadData };

            CheckConnectedTunnels(roadData.FromNavNode, tunnels, r => Chain.Insert(0, r));
            CheckConnectedTunnels(roadData.ToNavNode, tunnels, r => Chain.Add(r));

            SetStartingNode();
            SetEndingNode();
        }

        /// <summary>
        /// Depth-first walk: it takes the first remaining road that touches connectionNode, adds
        /// it, removes it and continues from that road's other end, stopping when no road touches
        /// the current node. It follows one branch only, so at a node shared by three tunnels the
        /// extra road is left for a later chain.
        /// </summary>
        public void CheckConnectedTunnels(NavNode connectionNode, List<RoadData> tunnels, Action<RoadData> addFunc)
        {
            for (int i = 0; i < tunnels.Count; i++)
            {
                RoadData road = tunnels[i];
                if (road.FromNavNode == connectionNode || road.ToNavNode == connectionNode)
                {
                    addFunc(road);
                    // Returning right after RemoveAt keeps the shifted indices from affecting this
                    // loop.
                    tunnels.RemoveAt(i);
                    CheckConnectedTunnels(road.GetOtherNode(connectionNode), tunnels, addFunc);
                    return;
                }
            }
        }

        /// <summary>
        /// Roads may be stored in either direction, so the start is the first road's node that is
        /// not shared with the second road. SecondNode is the point beside it on that road.
        /// </summary>
        public void SetStartingNode()
        {
            if (Chain.Count == 1)
            {
                StartingNode = Chain[0].FromNavNode;
                SecondNode = Chain[0].GetSecondPoint();

                return;
            }
            else if (Chain[0].FromNavNode == Chain[1].FromNavNode || Chain[0].FromNavNode == Chain[1].ToNavNode)
            {
                StartingNode = Chain[0].ToNavNode;
                SecondNode = Chain[0].GetSecondLastPoint();

                return;
            }

            StartingNode = Chain[0].FromNavNode;
            SecondNode = Chain[0].GetSecondPoint();
        }

        /// <summary>
        /// Mirrors SetStartingNode on the last two roads: if the last road runs from n5 to n6 and
        /// the one before ends at n5, EndingNode is n6 and SecondLastNode is that road's
        /// second-last point.
        /// </summary>
        public void SetEndingNode()
        {
            if (Chain.Count == 1)
            {
                EndingNode = Chain[0].ToNavNode;
                SecondLastNode = Chain[0].GetSecondLastPoint();

                return;
            }
            else if (Chain[^1].FromNavNode == Chain[^2].FromNavNode || Chain[^1].FromNavNode == Chain[^2].ToNavNode)
            {
                EndingNode = Chain[^1].ToNavNode;
                SecondLastNode = Chain[^1].GetSecondLastPoint();
                return;
            }

            EndingNode = Chain[^1].FromNavNode;
            SecondLastNode = Chain[^1].GetSecondPoint();
        }
    }
}
