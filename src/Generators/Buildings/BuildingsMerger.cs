/*
 * Groups buildings that must become one by writing a group index into each building's MergeIndex,
 * and later collapses each group into its largest non-part building. Add links two buildings,
 * joining or creating groups as needed. ResolveGroups then attaches every other member to the
 * outline and calls a delete callback for it.
 */
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Buildings
{
    public class BuildingsMerger
    {
     
        // Buildings are organized into groups. Index of a group is a unique key for each group
        private readonly Dictionary<int,HashSet<Building>> _groups = new Dictionary<int, HashSet<Building>>();

        // Whenever we create group we assign incrementing index
        private int _lastGroupIndex = 1;
     
        
        
        /// <summary>
        /// MergeIndex 0 means ungrouped, since indices start at 1. If both are grouped, the groups
        /// are joined; when it is the same group, this only renumbers it. If one is grouped, the
        /// other joins it. If neither is, a new group holds both.
        /// </summary>
        public void Add(Building a, Building b)
        {
            int groupA = a.MergeIndex;
            int groupB = b.MergeIndex;

            if (groupA!=0 && groupB!=0)
            {
                MergeGroups(groupA,groupB);
            }
            else if(groupA>0)
            {
                AddToGroup(groupA,b);
            }
            else if(groupB>0)
            {
                AddToGroup(groupB,a);
            }
            else
            {
                int newIndex = CreateGroup();
                AddToGroup(newIndex,a);
                AddToGroup(newIndex,b);
            }
        }

        /// <summary>
        /// Merge two given groups togather
        /// </summary>
        private void MergeGroups(int indexA, int indexB)
        {
            
            // Both old indices are dropped and every member is re-added under a fresh index, which
            // updates its MergeIndex. Example: groups 1 {A,B} and 2 {C} become group 3 {A,B,C}.
            HashSet<Building> groupA = _groups[indexA];
            HashSet<Building> groupB = _groups[indexB];
            _groups.Remove(indexA);
            _groups.Remove(indexB);
            int newGroup = CreateGroup();
            HashSet<Building> mergedSet = new HashSet<Building>();
            foreach (Building building in groupA)
            {
                mergedSet.Add(building);
            }
            foreach (Building building in groupB)
            {
                mergedSet.Add(building);
            }
            foreach (Building building in mergedSet)
            {
                AddToGroup(newGroup,building);
            }
         }

        /// <summary>
        /// Create a new group and return its new index
        /// </summary>
        public int CreateGroup()
        {
            // Indices only grow, so a removed index is never reused.
            int index = _lastGroupIndex;
            _lastGroupIndex++;
            _groups.Add(index,new HashSet<Building>());
            return index;
        }

        private void AddToGroup(int groupIndex, Building b)
        {
            b.MergeIndex=groupIndex;
            _groups[groupIndex].Add(b);
        }

        /// <summary>
        /// Resolve all groups which were created during merging process
        /// </summary>
        public void ResolveGroups(System.Action<Building> deleteBuilding)
        {

           
            foreach (HashSet<Building> buildings in _groups.Values)
            {
                // The outline is taken out of the set so it is neither attached to itself nor
                // deleted.
                Building outline = GetGroupOutline(buildings);
                buildings.Remove(outline);
              
                foreach (Building building in buildings)
                {
                    outline.AddBuildingPart(building);
                    deleteBuilding.Invoke(building);

                }
            }

        }

        /// <summary>
        /// Find building with largest area, this will be set as outline 
        /// </summary>
        private Building GetGroupOutline(HashSet<Building> buildings)
        {
            // Non-part buildings win first; only when the group has none does the second pass pick
            // the largest of all members. Example: part A of 300 and non-part B of 100 give B.
            // Ties keep whichever building the HashSet yields first.
            float maxSurface = float.NegativeInfinity;
            Building maxBuilding = null;
            foreach (var building in buildings)
            {
                if (building.Data.IsBuildingPart == false)
                {
                    if (building.Data.Surface.Value > maxSurface)
                    {
                        maxBuilding = building;
                        maxSurface = building.Data.Surface.Value;
                    }
                }
            }
            if (maxBuilding!=null)
            {
                return maxBuilding;
            }
            foreach (var building in buildings)
            {
                if (building.Data.Surface.Value > maxSurface)
                {
                    maxBuilding = building;
                    maxSurface = building.Data.Surface.Value;
                }
            }
            return maxBuilding;
        }
     
       
    }
}
