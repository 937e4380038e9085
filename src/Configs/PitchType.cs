/*
 * Describes one kind of pitch: its sport tag value, the prefab to place, and additional objects
 * placed with it. Each additional object has its own prefab and a size in meters on three axes.
 * Both classes are serializable so they can nest inside inspector-edited configs.
 */
using System;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    [Serializable]
    public class PitchType
    {
        [SerializeField] private string sportTag;
        public string SportTag => sportTag;
        
        [SerializeField] private GameObject pitchPrefab;
        public GameObject PitchPrefab => pitchPrefab;
        
        [SerializeField] private AdditionalPitchObjectModel[] additionalPitchObjectModels;
        public AdditionalPitchObjectModel[] AdditionalPitchObjectModels => additionalPitchObjectModels;
    }

    [Serializable]
    public class AdditionalPitchObjectModel
    {
        [SerializeField] private GameObject objectPrefab;
        public GameObject ObjectPrefab => objectPrefab;
        
        [SerializeField] private Meter3 meterwiseSize;
        public Meter3 MeterwiseSize => meterwiseSize;
    }
}
