/*
 * Land kinds as combinable flags: Water 2, Road 4, Forest 8.
 */
using UnityEngine;

namespace MapOperator.Runtime.Generators.Terrains
{
	[System.Flags]
	public enum LandType
	{
		None = 0,
		Water = (1 << 1),
		Road = (1 << 2),
		Forest = (1 << 3)
	}
}
