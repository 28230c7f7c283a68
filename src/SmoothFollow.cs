using UnityEngine;

/// <summary>
/// Chases the target from an offset in the target's frame, z counting backwards, and looks at the
/// target plus lookOffset. A speed of 0 takes the place or the look at once.
/// </summary>
public class SmoothFollow : MonoBehaviour {

	public Transform target;
	public Vector3 offset;
	public Vector3 lookOffset;
	public float positionSpeed;
	public float rotationSpeed;

	void LateUpdate () {
		Vector3 wantedPosition=target.position+target.rotation*new Vector3(offset.x, offset.y, -offset.z);
		if (positionSpeed>0) {
			transform.position=Vector3.Lerp(transform.position, wantedPosition, Time.deltaTime*positionSpeed);
		}
		else {
			transform.position=wantedPosition;
		}
		Quaternion wantedRotation=Quaternion.LookRotation(target.position+lookOffset-transform.position);
		if (rotationSpeed>0) {
			transform.rotation=Quaternion.Slerp(transform.rotation, wantedRotation, Time.deltaTime*rotationSpeed);
		}
		else {
			transform.rotation=wantedRotation;
		}
	}
}
