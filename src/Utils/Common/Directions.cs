/*
 * Bit flags for the six axis directions, with a pair for each axis; All sets the six low bits, 63.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Common
{
	[Flags]
	public enum Directions
	{
		None = 0,

		Left = 1 << 0,
		Right = 1 << 1,
		Down = 1 << 2,
		Up = 1 << 3,
		Back = 1 << 4,
		Forward = 1 << 5,

		XAxis = Left | Right,
		YAxis = Down | Up,
		ZAxis = Back | Forward,

		All = XAxis | YAxis | ZAxis,
	}
}
