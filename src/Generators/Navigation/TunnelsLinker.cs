/*
 * Splits a list of tunnel roads into connected chains; each TunnelsChain constructor removes the
 * roads it takes, so the loop ends once all are used, leaving the caller's list empty.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;

namespace MapOperator.Runtime.Generators.Navigation
{
    public class TunnelsLinker
    {
        public static List<TunnelsChain> Link(List<RoadData> tunnels)
        {
            List<TunnelsChain> chains = new List<TunnelsChain>();
            while (tunnels.Count > 0)
            {
                chains.Add(new TunnelsChain(tunnels));
            }
            return chains;
        }
    }
}
