/*
 * Rotation choices: closest or longest edge, an edge on one side, or column, row or longest
 * arrangement.
 */
namespace MapOperator.Runtime.Generators.RoofElements
{
	public enum RotationMode
	{
		ClosestEdge,
		LongestEdge,

		EdgeOnRight,
		EdgeOnLeft,
		EdgeOnTop,
		EdgeOnBottom,

		Column,
		Row,
		LongestArrangement,
	}
}
