/*
 * Names three kinds of directory: persistent data, streaming assets and system.
 */
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
	public enum DirectoryType
	{
		Persistent,
		StreamingAssets,
		System
	}
}
