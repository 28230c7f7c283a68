using UnityEngine;

public class SpeedGauge : MonoBehaviour {

	public float min=45;
	public float max=-225;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Throttle 0 sits at 45 degrees and 1 at -225. Lerp clamps, so throttle above 1 still
		// reads -225.
		transform.localEulerAngles=new Vector3(0, 0, Mathf.Lerp(min, max, PlaneController.throttle));
	}
}
