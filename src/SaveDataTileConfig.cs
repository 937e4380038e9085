/*
 * Generator config asset that also carries a cache configuration, assigned in the inspector and
 * exposed read-only.
 */
using System;
using MapOperator.Runtime.Configs;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "SaveDataTileConfig", menuName = "MapOperator/Configs/SaveDataTileConfig")]
public class SaveDataTileConfig : GeneratorConfig
{
	[SerializeField] private CacheConfig cacheConfig;
    public CacheConfig CacheConfig => cacheConfig;
}
