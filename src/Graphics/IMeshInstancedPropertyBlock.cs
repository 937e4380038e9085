/*
 * Describes instances that share one mesh and material, giving each index's position, rotation,
 * scale and property block.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace MapOperator.Runtime.Graphics
{
	public interface IMeshInstancedPropertyBlock
	{
		Mesh Mesh { get; }
		Material Material { get; }

		int Length { get; }

		Vector3 GetPosition(int index);

		Quaternion GetRotation(int index);

		Vector3 GetScale(int index);

		MaterialPropertyBlockWrapper GetMaterialPropertyBlockWrapper(int index);
	}
}
