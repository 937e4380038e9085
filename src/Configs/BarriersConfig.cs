using System;
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Settings of the barriers (fences, walls, hedges): the draft for each barrier value, values
    /// never built, the land areas drawn with a barrier round them, and how the pieces are drawn
    /// (GPU instancing, or one combined mesh per barrier, or one child object per piece).
    /// </summary>
    public class BarriersConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private BarrierTypeDraft[] barrierDrafts = Array.Empty<BarrierTypeDraft>();
        [SerializeField] private string[] excludedTypes = Array.Empty<string>();
        public BarrierLand[] lands = Array.Empty<BarrierLand>();
        [SerializeField] private bool useGpuInstantiating;
        [SerializeField] private bool combineMeshes = true;

        public bool UseGpuInstantiating => useGpuInstantiating;
        public bool CombineMeshes => combineMeshes;

        /// <summary>
        /// Whether a draft is set for the barrier value (compared without regard to case).
        /// </summary>
        public bool HasDraft(string barrierType)
        {
            return FindDraft(barrierType) != null;
        }

        public bool IsExcluded(string barrierType)
        {
            foreach (string excluded in excludedTypes)
            {
                if (string.Equals(excluded, barrierType, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The draft of the data's barrier value; the first draft when the value has none (land
        /// barriers are built whatever their value), null when no draft is set at all.
        /// </summary>
        public BarrierDraft GetDraft(BarrierData barrierData)
        {
            string barrierType = null;
            barrierData.Tags?.TryGetValue("barrier", out barrierType);
            BarrierDraft draft = FindDraft(barrierType);
            if (draft != null)
            {
                return draft;
            }

            return barrierDrafts.Length > 0 ? barrierDrafts[0].BarrierDraft : null;
        }

        /// <summary>
        /// The fill and end cap prefabs of every draft, each once.
        /// </summary>
        public override IEnumerable<GameObject> GetGameObjects()
        {
            var prefabs = new HashSet<GameObject>();
            foreach (BarrierTypeDraft typeDraft in barrierDrafts)
            {
                if (typeDraft.BarrierDraft == null)
                {
                    continue;
                }

                prefabs.Add(typeDraft.BarrierDraft.Fill);
                prefabs.Add(typeDraft.BarrierDraft.EndCap);
            }

            prefabs.Remove(null);
            return prefabs;
        }

        private BarrierDraft FindDraft(string barrierType)
        {
            if (string.IsNullOrEmpty(barrierType))
            {
                return null;
            }

            foreach (BarrierTypeDraft typeDraft in barrierDrafts)
            {
                if (typeDraft.BarrierDraft != null &&
                    string.Equals(typeDraft.Type, barrierType, StringComparison.OrdinalIgnoreCase))
                {
                    return typeDraft.BarrierDraft;
                }
            }

            return null;
        }
    }
}
