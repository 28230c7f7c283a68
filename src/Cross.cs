using UnityEngine;

/// <summary>
/// Spins at 120 degrees per second and bobs and pulses with a shared sine wave.
/// </summary>
public class Cross : MonoBehaviour {

	private Vector3 initPos;
	private float initScale;

	// Use this for initialization
	void Start () {
		initPos=transform.localPosition;
		initScale=transform.localScale.magnitude;
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(Vector3.up*Time.deltaTime*120, Space.Self);
		float wave=Mathf.Sin(Time.time*6);
		transform.localPosition=initPos+Vector3.up*wave*0.3f;
		// The scale swings between 2.2 and 4.2 times the starting magnitude.
		transform.localScale=Vector3.one*3.2f*initScale+Vector3.one*wave*initScale;
	}
}
