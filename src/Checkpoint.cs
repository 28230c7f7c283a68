using UnityEngine;

/// <summary>
/// A gate of the course. The plane flying through the current gate saves its respawn point there, and
/// the next gate becomes current; the gate that no other leads to starts the course.
/// </summary>
public class Checkpoint : MonoBehaviour {

	public static Checkpoint current;
	public Checkpoint next;
	bool hasPrevious;

	void Awake () {
		if (next!=null) {
			next.hasPrevious=true;
		}
	}

	// Start runs after every gate's Awake, so each knows by now whether one leads to it.
	void Start () {
		if (!hasPrevious) {
			current=this;
		}
	}

	void OnTriggerEnter (Collider other) {
		PlaneController plane=other.GetComponent<PlaneController>();
		if (this==current&&plane!=null) {
			plane.CheckpointSave(transform.position, transform.rotation, 0);
			current=next;
		}
	}
}
