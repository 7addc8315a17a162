using UnityEngine;

public partial class PlayerSniper_Movement : MonoBehaviour
{
	/// <summary>
	/// Looks straight ahead within reach for a wall of the level whose flat top lies from n_heightMax
	/// down to n_heightMin relative to the eye. Gives the point on the wall's top edge, the wall's
	/// level outward normal, and whether there is room to stand on the top.
	/// </summary>
	bool FindLedge(out Vector3 o_ledgePosition, out Vector3 o_ledgeNormal, out bool o_ledgeClimbable, float n_heightMax, float n_heightMin)
	{
		RaycastHit hitResult;
		Vector3 forward = transform.rotation * Vector3.forward;

		o_ledgePosition = Vector3.zero;
		o_ledgeNormal = Vector3.zero;
		o_ledgeClimbable = false;

		// Looks down onto the top 1.5 ahead, from the highest height of the range to the lowest; a
		// ray that starts inside the wall finds nothing, so a top above the range is not found.
		Vector3 rayStart = transform.position + new Vector3(0.0f, m_currentHeight + n_heightMax, 0.0f) + forward * 1.5f;
		if(!Physics.Raycast(rayStart, Vector3.down, out hitResult, n_heightMax - n_heightMin, 1 << 8) || hitResult.normal.y < 0.7f) {
			return false;
		}
		float topHeight = hitResult.point.y;

		// The wall's face, just under its top, straight ahead.
		rayStart = new Vector3(transform.position.x, topHeight - 0.1f, transform.position.z);
		if(!Physics.Raycast(rayStart, forward, out hitResult, 1.5f, 1 << 8)) {
			return false;
		}
		o_ledgeNormal = new Vector3(hitResult.normal.x, 0.0f, hitResult.normal.z).normalized;
		o_ledgePosition = new Vector3(hitResult.point.x, topHeight, hitResult.point.z);

		// Room to stand when nothing of the level lies within the standing height above the top.
		rayStart = o_ledgePosition - o_ledgeNormal * 0.5f + new Vector3(0.0f, 0.05f, 0.0f);
		o_ledgeClimbable = !Physics.Raycast(rayStart, Vector3.up, out hitResult, 4.4f, 1 << 8);

		return true;
	}

	/// <summary>
	/// The ledge search on the step's range; a step is climbed without hanging, so it is found only
	/// where there is room to stand on it.
	/// </summary>
	bool FindStep(out Vector3 o_ledgePosition, out Vector3 o_ledgeNormal, out bool o_ledgeClimbable, float n_heightMax, float n_heightMin)
	{
		if(FindLedge(out o_ledgePosition, out o_ledgeNormal, out o_ledgeClimbable, n_heightMax, n_heightMin) && o_ledgeClimbable) {
			return true;
		}

		o_ledgePosition = Vector3.zero;
		o_ledgeNormal = Vector3.zero;
		o_ledgeClimbable = false;

		return false;
	}
}
