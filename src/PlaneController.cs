/*
 * Flies a player aircraft on top of Unity physics, with engine sounds, chase camera, crash
 * handling and checkpoint restore. FixedUpdate reads keys, tilt values and the device
 * accelerometer and applies them as torques. It then sets the rigidbody velocity directly from
 * throttle, and physics changes only the vertical part. Public static fields (throttle, tilts,
 * crashed, altitude, distance, cameraMode) are shared with other scripts, such as a gauge that
 * reads throttle. A crash sets a timer, and FixedUpdate then calls LoadCheckpoint to restore the
 * state saved by CheckpointSave. After Start, LoadCheckpoint or TurnOn, collisions are ignored for
 * about a second.
 */
using UnityEngine;
using System.Collections;

public class PlaneController : MonoBehaviour {
	
	public float acceleration=20;
	public float brakeForce=20;
	public float takeOffSpeed=120;
	public float maxSpeed=200;
	public float upStrength=500000;
	public float maxUpSpeed=2;
	public float tiltStrength=500000;
	public float maxTiltSpeed=3;
	/// <summary>
	/// Target throttle in 0..1, raised and lowered by W/S here or by other scripts. Actual throttle
	/// and propellerThrottle follow it at their own rates.
	/// </summary>
	public static float idealThrottle=0;
	/// <summary>
	/// Slow-following copy of idealThrottle that picks the propeller blade set and speed in Update
	/// and sets how fast the start sound's pitch rises.
	/// </summary>
	float propellerThrottle;
	public static float verticalTilt=0;
	public static float horizontalTilt=0;
	/// <summary>
	/// Actual throttle; forward speed is maxSpeed times this, so 0.6 with maxSpeed 200 gives 120. A
	/// dive can push it up to 1.2.
	/// </summary>
	public static float throttle=0;
	float gravity=1;
	/// <summary>
	/// Velocity written to the rigidbody on the previous physics step, so the next step can see
	/// what physics added on top of it.
	/// </summary>
	Vector3 lastSetVelocity=Vector3.zero;
	public static bool crashed=false;
	ConstantForce force;
	float initialGravityForce;
	/// <summary>
	/// Forward speed over takeOffSpeed, clamped to 0..1; scales gravity, control authority, rudder
	/// and flap angles, and wheel steering.
	/// </summary>
	float takeOffPower;
	public WheelCollider[] frontWheels;
	public WheelCollider[] rearWheels;
	float wheelSteer;
	public float regularBladeSpeed=20;
	public float blurBlades1Speed=10;
	public float blurBlades2Speed=2;
	public Transform[] regularBlades;
	public Transform[] blurBlades1;
	public Transform[] blurBlades2;
	public Transform[] wheels;
	public Transform[] wheelsDown;
	public Transform[] wheelsIn;
	public ParticleSystem[] crashParticles;
	public GameObject crashedModel;
	Vector3 localVelocity;
	Vector3 lastVelocity=Vector3.zero;
	Vector3 planeSize=Vector3.one;
	Transform centerOfMass;
	public float startThrottle;
	/// <summary>
	/// Accelerometer reading captured by Calibrate and subtracted from every later reading, so the
	/// pose at calibration counts as neutral.
	/// </summary>
	static Vector3 calibration=Vector3.zero;
	public bool lockSteering;
	int groundedWheels;
	public AudioSource takeOffSound;
	public AudioSource landSound;
	public AudioSource flySound;
	public AudioSource idleSound;
	public AudioSource startSound;
	/// <summary>
	/// While true, collision callbacks return at once; it is cleared about a second after being
	/// set.
	/// </summary>
	bool turnOffProtect;
	public static float altitude=0;
	public static float distance=0;
	public static int cameraMode=0;
	GameObject debris;
	Vector3 savePos=Vector3.zero;
	Quaternion saveRot=Quaternion.identity;
	float saveThrot;
	float crashTimer;
	SmoothFollow follower;
	public Transform rudder;
	public Transform leftFlap;
	public Transform rightFlap;
	public static AudioSource chatterSource;

	/// <summary>
	/// Starts a random chatter clip on the shared audio source only if it is idle, so a clip
	/// already playing is never cut off.
	/// </summary>
	public static void PlayChatter() {
		if (!chatterSource.isPlaying) {
			chatterSource.Stop();
			// Integer Random.Range excludes its upper bound, so the clip number is 1 to 9.
			AudioClip clip=Resources.Load<AudioClip>("Sounds/Chatter/Chatter_"+Random.Range(1, 10));
			chatterSource.clip=clip;
			chatterSource.Play();
		}
	}

	// Use this for initialization
	void Start () {
		chatterSource=GetComponent<AudioSource>();
		PlayChatter();
		// Bounds of the first child mesh; its x and z serve as lever arms for the roll and
		// ground-pitch forces.
		planeSize=GetComponentInChildren<MeshFilter>().sharedMesh.bounds.size;
		force=GetComponent<ConstantForce>();
		// Downward pull of the ConstantForce at full strength; FixedUpdate scales this value down
		// as the plane speeds up.
		initialGravityForce=force.force.y;
		centerOfMass=transform.FindChild("CenterOfMass");
		rigidbody.centerOfMass=centerOfMass.localPosition;
		Screen.sleepTimeout=SleepTimeout.NeverSleep;
		// Throttle, target and propeller all start at the same value, so no ramp-up is heard or
		// seen at the start.
		throttle=idealThrottle=propellerThrottle=startThrottle;
		savePos=transform.position;
		saveRot=transform.rotation;
		saveThrot=throttle;
		follower=Camera.main.GetComponent<SmoothFollow>();
		follower.target=transform;
		idleSound.volume=0;
		flySound.volume=0;
		takeOffSound.volume=0;
		landSound.volume=0;
		// Creates an ad banner at the bottom centre of the screen; OnDestroy removes it.
		AdMobAndroid.createBanner("YOUR_ADMOB_AD_UNIT_ID", AdMobAndroidAd.Banner, AdMobAdPlacement.BottomCenter);
		turnOffProtect=true;
	}

	void OnDestroy() {
		AdMobAndroid.destroyBanner();
	}

	/// <summary>
	/// Call this while the device is held in its neutral pose.
	/// </summary>
	public static void Calibrate() {
		calibration=Input.acceleration;
	}

	void FixedUpdate() {
		// Set again every physics step and on checkpoint load, so moving the CenterOfMass child
		// takes effect.
		rigidbody.centerOfMass=centerOfMass.localPosition;

		// Position and distance are divided by 3 and rounded for display; a height of 301 gives
		// altitude 100.
		altitude=Mathf.Round(transform.position.y/3);
		if (Checkpoint.current!=null) {
			distance=Mathf.Round(Vector3.Distance(transform.position, Checkpoint.current.transform.position)/3);
		}
		
		// Three camera presets. Mode 2 uses zero follow speeds, and what that does to the camera
		// is up to SmoothFollow.
		if (cameraMode==0) {
			follower.offset=new Vector3(0, 30, 90);
			follower.lookOffset=new Vector3(0, 2, 0);
			follower.positionSpeed=25;
			follower.rotationSpeed=10;
		}
		if (cameraMode==1) {
			follower.offset=new Vector3(0, 45, 130);
			follower.lookOffset=new Vector3(0, 3.8f, 0);
			follower.positionSpeed=25;
			follower.rotationSpeed=8;
		}
		if (cameraMode==2) {
			follower.offset=new Vector3(0, 5, -50);
			follower.lookOffset=new Vector3(0, 0, 0);
			follower.positionSpeed=0;
			follower.rotationSpeed=0;
		}

		// Counts grounded wheels. groundedWheels keeps the count, and groundedFraction becomes the
		// share, e.g. 3 of 4 gives 0.75.
		float groundedFraction=0;
		for (int i=0; i<frontWheels.Length; i++) {
			 if (frontWheels[i].isGrounded) {
				groundedFraction++;
			}
		}
		for (int i=0; i<rearWheels.Length; i++) {
			if (rearWheels[i].isGrounded) {
				groundedFraction++;
			}
		}
		groundedWheels=Mathf.RoundToInt(groundedFraction);
		groundedFraction/=frontWheels.Length+rearWheels.Length;

		// Restarts the start sound at low pitch when power is requested from a dead stop; its
		// pitch then rises to 1 at a rate set by propellerThrottle.
		if (throttle==0&&idealThrottle>0.1f) {
			startSound.Stop();
			startSound.Play();
			startSound.pitch=0.4f;
		}
		if (startSound.isPlaying) {
			startSound.pitch=Mathf.MoveTowards(startSound.pitch, 1, Time.deltaTime*propellerThrottle/0.3f);
		}

		// Fades exactly one loop in and the others out, at one volume unit per second. Grounded
		// and speeding up uses take-off. Grounded, slowing and still fast uses landing. Airborne
		// uses flight. Otherwise idle, once the start sound is past 0.8 s or has stopped.
		if (groundedWheels>0&&idealThrottle>throttle&&takeOffPower>=0.5f) {
			takeOffSound.volume=Mathf.MoveTowards(takeOffSound.volume, 1, Time.deltaTime);
			idleSound.volume=Mathf.MoveTowards(idleSound.volume, 0, Time.deltaTime);
			landSound.volume=Mathf.MoveTowards(landSound.volume, 0, Time.deltaTime);
			flySound.volume=Mathf.MoveTowards(flySound.volume, 0, Time.deltaTime);
		}
		else if (groundedWheels>0&&idealThrottle<throttle&&localVelocity.z>=takeOffSpeed&&takeOffPower>=0.4f) {
			idleSound.volume=Mathf.MoveTowards(idleSound.volume, 0, Time.deltaTime);
			landSound.volume=Mathf.MoveTowards(landSound.volume, 1, Time.deltaTime);
			takeOffSound.volume=Mathf.MoveTowards(takeOffSound.volume, 0, Time.deltaTime);
			flySound.volume=Mathf.MoveTowards(flySound.volume, 0, Time.deltaTime);
		}
		else if (groundedWheels==0) {
			// Throttle 0.5 gives 0.6, clamped up to 0.7; throttle 1 or more gives 1.2.
			flySound.pitch=Mathf.Clamp(1.2f*throttle, 0.7f, 1.2f);
			idleSound.volume=Mathf.MoveTowards(idleSound.volume, 0, Time.deltaTime);
			flySound.volume=Mathf.MoveTowards(flySound.volume, 1, Time.deltaTime);
			takeOffSound.volume=Mathf.MoveTowards(takeOffSound.volume, 0, Time.deltaTime);
			landSound.volume=Mathf.MoveTowards(landSound.volume, 0, Time.deltaTime);
		}
		else {
			if (throttle>0&&(startSound.time>=0.8f||!startSound.isPlaying)) {
				// Throttle 0.25 gives pitch 1.0.
				idleSound.pitch=throttle/0.5f+0.5f;
				idleSound.volume=Mathf.MoveTowards(idleSound.volume, 1, Time.deltaTime);
				flySound.volume=Mathf.MoveTowards(flySound.volume, 0, Time.deltaTime);
				takeOffSound.volume=Mathf.MoveTowards(takeOffSound.volume, 0, Time.deltaTime);
				landSound.volume=Mathf.MoveTowards(landSound.volume, 0, Time.deltaTime);
			}
			else {
				idleSound.volume=Mathf.MoveTowards(idleSound.volume, 0, Time.deltaTime);
				flySound.volume=Mathf.MoveTowards(flySound.volume, 0, Time.deltaTime);
				takeOffSound.volume=Mathf.MoveTowards(takeOffSound.volume, 0, Time.deltaTime);
				landSound.volume=Mathf.MoveTowards(landSound.volume, 0, Time.deltaTime);
			}
		}

		// wheels, wheelsIn and wheelsDown are matched by index. Gear retracts in the air at full
		// take-off speed and throttle 0.7 or more. It lowers when the target drops below 0.6, and
		// lowers faster on the ground.
		if (groundedWheels==0) {
			if (takeOffPower>=1&&throttle>=0.7f) {
				for (int i=0; i<wheels.Length; i++) {
					wheels[i].localPosition=Vector3.MoveTowards(wheels[i].localPosition, wheelsIn[i].localPosition, Time.deltaTime*0.5f);
					wheels[i].localRotation=Quaternion.RotateTowards(wheels[i].localRotation, wheelsIn[i].localRotation, Time.deltaTime*20);
				}
			}
			else {
				if (idealThrottle<0.6f) {
					for (int i=0; i<wheels.Length; i++) {
						wheels[i].localPosition=Vector3.MoveTowards(wheels[i].localPosition, wheelsDown[i].localPosition, Time.deltaTime*1);
						wheels[i].localRotation=Quaternion.RotateTowards(wheels[i].localRotation, wheelsDown[i].localRotation, Time.deltaTime*30);
					}
				}
			}
		}
		else {
			for (int i=0; i<wheels.Length; i++) {
				wheels[i].localPosition=Vector3.MoveTowards(wheels[i].localPosition, wheelsDown[i].localPosition, Time.deltaTime*2);
				wheels[i].localRotation=Quaternion.RotateTowards(wheels[i].localRotation, wheelsDown[i].localRotation, Time.deltaTime*50);
			}
		}

		// Sounds and gear above still update during a crash. The flight code below is skipped
		// until crashTimer passes, and then the checkpoint is restored.
		if (crashed) {
			if (crashTimer<Time.time) {
				LoadCheckpoint();
			}
			return;
		}
		if (rigidbody.isKinematic) {
			return;
		}

		// Dot products with world up: angleUp is 1 when level and 0 on a wingtip; angleForwardUp
		// is positive when the nose points up.
		float angleUp=Vector3.Dot(transform.up, Vector3.up);
		float angleUpAbs=Mathf.Abs(angleUp);
		float angleForwardUp=Vector3.Dot(transform.forward, Vector3.up);
		float angleForwardUpAbs=Mathf.Abs(angleForwardUp);

		localVelocity=transform.InverseTransformDirection(rigidbody.velocity);
		Vector3 angularVelocity=transform.InverseTransformDirection(rigidbody.angularVelocity);

		// Reaches 1 at take-off speed. Gravity fades as it rises and also with nose pitch; for
		// example takeOffPower 0.6 and angleForwardUpAbs 0.2 give gravityRatio
		// clamp01(0.4-0.1)=0.3.
		takeOffPower=Mathf.Clamp01(localVelocity.z/takeOffSpeed);

		gravity=1-takeOffPower;
		float gravityRatio=Mathf.Clamp01(gravity-0.5f*angleForwardUpAbs);
		Vector3 tempVec=force.force;
		tempVec.y=initialGravityForce*gravityRatio;
		force.force=tempVec;

		// Spools up at 0.08 per second and down at 0.04, so 0 to 1 takes 12.5 seconds.
		if (idealThrottle>propellerThrottle) {
			propellerThrottle=Mathf.MoveTowards(propellerThrottle, idealThrottle, Time.deltaTime*0.08f);
		}
		else {
			propellerThrottle=Mathf.MoveTowards(propellerThrottle, idealThrottle, Time.deltaTime*0.04f);
		}

		if (Input.GetKey(KeyCode.W)) {
			idealThrottle=Mathf.MoveTowards(idealThrottle, 1, Time.deltaTime);
		}
		if (Input.GetKey(KeyCode.S)) {
			idealThrottle=Mathf.MoveTowards(idealThrottle, 0, Time.deltaTime);
		}

		// Needs at least two front and two rear wheels. A wheel with no ground hit counts as fully
		// extended (1).
		if (groundedFraction>0) {
			WheelHit hit;

			float flFrac=1;
			float frFrac=1;
			float rlFrac=1;
			float rrFrac=1;

			bool hitTest=false;
			hitTest=frontWheels[0].GetGroundHit(out hit);
			if (hitTest) {
				// Suspension extension as a fraction: the distance to the hit point minus the
				// radius, over the travel length. 0 is fully compressed and 1 fully extended.
				flFrac=(-frontWheels[0].transform.InverseTransformPoint(hit.point).y-frontWheels[0].radius)/frontWheels[0].suspensionDistance;
			}
			hitTest=frontWheels[1].GetGroundHit(out hit);
			if (hitTest) {
				frFrac=(-frontWheels[1].transform.InverseTransformPoint(hit.point).y-frontWheels[1].radius)/frontWheels[1].suspensionDistance;
			}
			hitTest=rearWheels[0].GetGroundHit(out hit);
			if (hitTest) {
				rlFrac=(-rearWheels[0].transform.InverseTransformPoint(hit.point).y-rearWheels[0].radius)/rearWheels[0].suspensionDistance;
			}
			hitTest=rearWheels[1].GetGroundHit(out hit);
			if (hitTest) {
				rrFrac=(-rearWheels[1].transform.InverseTransformPoint(hit.point).y-rearWheels[1].radius)/rearWheels[1].suspensionDistance;
			}
			// Average right-minus-left extension across both axles. Its sign picks which side gets
			// a vertical force, scaled by mass, at one wingtip distance out.
			float roll=((frFrac-flFrac)+(rrFrac-rlFrac))/2;
			if (roll<0) {
				rigidbody.AddForceAtPosition(transform.up*roll*100*rigidbody.mass, transform.position-transform.right*planeSize.x, ForceMode.Force);
			}
			if (roll>0) {
				rigidbody.AddForceAtPosition(-transform.up*roll*100*rigidbody.mass, transform.position+transform.right*planeSize.x, ForceMode.Force);
			}
		}
		// At acceleration 20 the throttle rises 2 units per second. Braking adds
		// brakeForce×0.0005×groundedFraction per step, so it slows faster with more wheels down.
		if (idealThrottle>throttle) {
			throttle=Mathf.MoveTowards(throttle, idealThrottle, Time.deltaTime*acceleration*0.1f);
		}
		else {
			throttle=Mathf.MoveTowards(throttle, idealThrottle, Time.deltaTime*brakeForce*0.1f+brakeForce*0.0005f*groundedFraction);
		}
		// Only past about 6° of pitch. Nose up bleeds throttle toward 0.2. Nose down pulls it
		// toward 1.2, faster with a higher target throttle.
		if (angleForwardUpAbs>=0.1f) {
			if (angleForwardUp>0) {
				if (throttle>0.2f) {
					throttle=Mathf.MoveTowards(throttle, 0.2f, Time.deltaTime*rigidbody.mass*0.000004f*(angleForwardUpAbs*3));
				}
			}
			else {
				throttle=Mathf.MoveTowards(throttle, 1.2f, Time.deltaTime*rigidbody.mass*0.00002f*angleForwardUpAbs*idealThrottle);
			}
		}

		// Accelerometer offsets are rounded to three decimals, and anything within 0.05 of neutral
		// becomes zero. Input is ignored unless the control type is "accelerometer".
		Vector3 currentInput=Input.acceleration-calibration;
		if (GameManager.controlType!="accelerometer") {
			currentInput=Vector3.zero;
		}
		else {
			currentInput.x=Mathf.Round(currentInput.x*1000)/1000;
			if (Mathf.Abs(currentInput.x)<=0.05f) {
				currentInput.x=0;
			}
			currentInput.y=Mathf.Round(currentInput.y*1000)/1000;
			if (Mathf.Abs(currentInput.y)<=0.05f) {
				currentInput.y=0;
			}
			currentInput.z=Mathf.Round(currentInput.z*1000)/1000;
			if (Mathf.Abs(currentInput.z)<=0.05f) {
				currentInput.z=0;
			}
		}
		if (lockSteering) {
			horizontalTilt=0;
			currentInput.x=0;
		}
		// Tilt values and tilt input add up; verticalTilt 0.3 with input y 0.2 gives 0.7, clamped
		// to ±1.
		float vTilt=Mathf.Clamp(verticalTilt+currentInput.y*2, -1, 1);
		float hTilt=Mathf.Clamp(-horizontalTilt+-currentInput.x*2, -1, 1);

		if (rudder!=null) {
			// Turns the rudder with steering, up to 20° at full take-off power, on top of a fixed
			// −30° base about x.
			rudder.localRotation=Quaternion.AngleAxis(20*hTilt*takeOffPower, transform.InverseTransformDirection(rudder.up))*Quaternion.AngleAxis(-30, Vector3.right);
		}

		if (leftFlap!=null&&rightFlap!=null) {
			leftFlap.transform.localEulerAngles=Vector3.up*-25+-Vector3.right*45*vTilt*takeOffPower;
			rightFlap.transform.localEulerAngles=Vector3.up*25+-Vector3.right*45*vTilt*takeOffPower;
		}

		// Pitch torque grows with take-off power, so it is zero at rest.
		float torque=vTilt*upStrength*takeOffPower;

		// Torque is only added while pitch rate is under maxUpSpeed in that direction. With two or
		// more wheels down it is a force at the nose instead.
		if ((angularVelocity.x>-maxUpSpeed&&torque<0||angularVelocity.x<maxUpSpeed&&torque>0)) {
			if (groundedWheels>1) {
				rigidbody.AddForceAtPosition(transform.up*-torque*0.02f, transform.position+transform.forward*planeSize.z, ForceMode.Force);
			}
			else {
				rigidbody.AddTorque(transform.right*torque, ForceMode.Force);
			}
		}


		torque=hTilt*tiltStrength*takeOffPower;
		
		// Yaw is capped at maxTiltSpeed the same way. Torque against the current spin is tripled
		// with the accelerometer and doubled otherwise, so turns reverse quickly.
		if ((angularVelocity.y>-maxTiltSpeed&&torque<0||angularVelocity.y<maxTiltSpeed&&torque>0)) {
			if (angularVelocity.y>0&&torque<0||angularVelocity.y<0&&torque>0) {
				if (GameManager.controlType=="accelerometer") {
					torque*=3;
				}
				else {
					torque*=2;
				}
			}
			rigidbody.AddTorque(transform.up*-torque, ForceMode.Force);
		}

		// Once the plane is banked enough that angleUpAbs is under 0.9, a yaw torque about world
		// up grows with bank, turning the plane toward its lower wing.
		float bank=Vector3.Dot(transform.right, Vector3.up);
		if (angleUpAbs<0.9f) {
			rigidbody.AddTorque(Vector3.up*(1-angleUpAbs)*150000*-bank, ForceMode.Force);
		}

		// Keeps only the vertical velocity physics added since the last step. A drop while
		// climbing is reduced by lastSetVelocity.y×takeOffPower/(mass/10) but never turned upward.
		// Mass 1000, climb 50 and full power add 0.5.
		Vector3 velocityChange=rigidbody.velocity-lastSetVelocity;
		if (velocityChange.y<0&&lastSetVelocity.y>0) {
				velocityChange.y+=lastSetVelocity.y*takeOffPower/(rigidbody.mass/10);
				if (velocityChange.y>0) {
					velocityChange.y=0;
				}
		}
		// Forward speed is set by throttle rather than by forces, so horizontal drift from physics
		// is removed every step.
		lastSetVelocity=transform.forward*maxSpeed*throttle;
		rigidbody.velocity=lastSetVelocity+Vector3.up*velocityChange.y;


		// Moving toward more steer in the current direction uses 0.2 per second, and the other way
		// 0.4. With horizontalTilt at 0 or above, the target is hTilt tripled.
		if (wheelSteer>0) {
			if (horizontalTilt>=0) {
				wheelSteer=Mathf.MoveTowards(wheelSteer, Mathf.Clamp(-hTilt*3, -1, 1), Time.deltaTime*0.2f);
			}
			else {
				wheelSteer=Mathf.MoveTowards(wheelSteer, -hTilt, Time.deltaTime*0.4f);
			}
		}
		else {
			if (horizontalTilt>=0) {
				wheelSteer=Mathf.MoveTowards(wheelSteer, Mathf.Clamp(-hTilt*3, -1, 1), Time.deltaTime*0.4f);
			}
			else {
				wheelSteer=Mathf.MoveTowards(wheelSteer, -hTilt, Time.deltaTime*0.2f);
			}
		}
		for (int i=0; i<frontWheels.Length; i++) {
			// Front-wheel steer fades with speed: take-off power 0.4 gives 0.4×45 = 18° at full
			// wheelSteer, and none at 2/3 or above.
			frontWheels[i].steerAngle=wheelSteer*45*Mathf.Clamp01(1-1.5f*takeOffPower);
		}
		// Slowly rolls the wings back toward level around the current heading unless the plane is
		// nearly on its side.
		if (angleUpAbs>0.1f) {
			Quaternion toRot=Quaternion.LookRotation(transform.forward, Vector3.up);
			transform.rotation=Quaternion.Slerp(transform.rotation, toRot, Time.deltaTime*0.5f);
		}

	}

	/// <summary>
	/// Saves the current throttle; a checkpoint passed at low throttle therefore restores onto the
	/// runway.
	/// </summary>
	public void CheckpointSave(Vector3 pos, Quaternion rot, float minThrottle) {
		savePos=pos;
		saveRot=rot;
		saveThrot=throttle;
	}

	/// <summary>
	/// Restores the saved pose and throttle, removes debris, turns physics and renderers back on,
	/// stops crash particles and opens a new grace period.
	/// </summary>
	public void LoadCheckpoint() {
		transform.position=savePos;
		transform.rotation=saveRot;

		RaycastHit hit;
		// At a saved throttle of 0.2 or less, a runway within 65 units below gets the plane placed
		// 2 units above it along its normal.
		if (saveThrot<=0.2f&&Physics.Raycast(transform.position, -Vector3.up, out hit, 65)&&hit.transform.tag=="RUNWAY") {
			transform.position=hit.point+hit.normal*2;
		}
		Camera.main.transform.position=transform.position-transform.forward*5;
		if (debris!=null) {
			Destroy(debris);
		}
		debris=null;
		crashed=false;
		collider.enabled=true;
		rigidbody.isKinematic=false;
		rigidbody.velocity=Vector3.zero;
		rigidbody.centerOfMass=centerOfMass.localPosition;
		// Primes lastSetVelocity so the first step after loading sees no vertical change from
		// physics.
		lastSetVelocity=transform.forward*maxSpeed*saveThrot;
		throttle=idealThrottle=saveThrot;
		Renderer[] ppRenderers=GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in ppRenderers) {
			rend.enabled=true;
		}
		foreach (ParticleSystem particles in crashParticles) {
			particles.Stop();
		}

		turnOffProtect=true;
	}

	/// <summary>
	/// Shows one of three blade sets by propellerThrottle: up to 0.2, up to 0.55, and above. Each
	/// set spins faster within its band, e.g. set one at 0.55 turns at 1.43 times its base speed.
	/// </summary>
	void Update () {
		if (propellerThrottle<=0.2f) {
			if (blurBlades1.Length>0) {
				blurBlades1[0].parent.gameObject.SetActive(false);
			}
			if (blurBlades2.Length>0) {
				blurBlades2[0].parent.gameObject.SetActive(false);
			}
			if (regularBlades.Length>0) {
				regularBlades[0].parent.gameObject.SetActive(true);
			}
			foreach (Transform t in regularBlades) {
				t.Rotate(Vector3.forward*regularBladeSpeed*(propellerThrottle/0.1f)*Time.deltaTime, Space.Self);
			}
		}
		else if (propellerThrottle<=0.55f) {
			if (regularBlades.Length>0) {
				regularBlades[0].parent.gameObject.SetActive(false);
			}
			if (blurBlades2.Length>0) {
				blurBlades2[0].parent.gameObject.SetActive(false);
			}
			if (blurBlades1.Length>0) {
				blurBlades1[0].parent.gameObject.SetActive(true);
			}
			foreach (Transform t in blurBlades1) {
				t.Rotate(Vector3.forward*blurBlades1Speed*((propellerThrottle-0.05f)/0.35f)*Time.deltaTime, Space.Self);
			}
		}
		else {
			if (regularBlades.Length>0) {
				regularBlades[0].parent.gameObject.SetActive(false);
			}
			if (blurBlades1.Length>0) {
				blurBlades1[0].parent.gameObject.SetActive(false);
			}
			if (blurBlades2.Length>0) {
				blurBlades2[0].parent.gameObject.SetActive(true);
			}
			foreach (Transform t in blurBlades2) {
				t.Rotate(Vector3.forward*blurBlades2Speed*((propellerThrottle-0.4f)/0.45f)*Time.deltaTime, Space.Self);
			}
		}
	}

	/// <summary>
	/// Keeps the velocity from before the next physics step, so collision code can judge impact
	/// speed.
	/// </summary>
	void LateUpdate() {
		lastVelocity=rigidbody.velocity;
		if (turnOffProtect) {
			StartCoroutine(WearOffProtection());
		}
	}

	IEnumerator WearOffProtection() {
		yield return new WaitForSeconds(1);
		turnOffProtect=false;
	}

	/// <summary>
	/// Hitting anything other than a runway, or hitting with the plane tilted or nose down, is a
	/// crash. It is hard at or above take-off speed and soft below it.
	/// </summary>
	void OnCollisionEnter(Collision col) {
		if (turnOffProtect) {
			return;
		}
		if (!crashed) {
			Vector3 ppNormal=Vector3.zero;
			RaycastHit hit;
			Vector3 ppPosition=transform.position;
			if (col.contacts.Length>0) {
				ppPosition=col.contacts[0].point;
			}
			if (Physics.Raycast(ppPosition+Vector3.up, -Vector3.up, out hit, 5)) {
				ppNormal=hit.normal;
			}
			else {
				ppNormal=Vector3.up;
			}
			float ppAngle=Vector3.Dot(ppNormal, transform.up);
			float ppForward=Vector3.Dot(ppNormal, transform.forward);
			if (col.transform.tag!="RUNWAY" || ppAngle<0.3f || ppForward<-0.1f) {
				if (lastVelocity.magnitude>=takeOffSpeed) {
					Crash(true);
				}
				else {
					Crash(false);
				}
			}
			// On a nose-level or nose-down contact, spin and vertical speed are cleared even when
			// no crash happens.
			if (ppForward<=0) {
				rigidbody.angularVelocity=Vector3.zero;
				Vector3 flatVelocity=rigidbody.velocity;
				flatVelocity.y=0;
				rigidbody.velocity=flatVelocity;
			}
		}
	}

	/// <summary>
	/// A hard crash hides all but the crash-particle renderers, spawns debris moving at the plane's
	/// speed and freezes the body. A soft crash halves speed and plays particles. Both restore the
	/// checkpoint after 4 seconds.
	/// </summary>
	void Crash(bool hard) {
		crashed = true;
		if (hard) {
			collider.enabled = false;
			Renderer[] ppRenderers=GetComponentsInChildren<Renderer>();
			foreach (Renderer rend in ppRenderers) {
				bool ppFlag=false;
				// Marks a renderer as kept if its transform is one of the crash particle systems.
				for (int i=0; i<crashParticles.Length; i++) {
					ppFlag=false;
					if (rend.transform==crashParticles[i].transform) {
						ppFlag=true;
						break;
					}
				}
				if (!ppFlag) {
					rend.enabled=false;
				}
			}
			debris=(GameObject)Instantiate(crashedModel, transform.position, transform.rotation);
			Rigidbody[] rbs=debris.GetComponentsInChildren<Rigidbody>();
			if (rbs!=null) {
				foreach (Rigidbody rb in rbs) {
					rb.velocity=rigidbody.velocity;
				}
			}
			rigidbody.isKinematic = true;
		}
		else {
			rigidbody.velocity/=2;
			foreach (ParticleSystem particles in crashParticles) {
				particles.Play();
			}
		}
		crashTimer=Time.time+4;
	}

	/// <summary>
	/// Needs at least three of the four wheels down, throttle 0.1 or lower and almost no forward
	/// speed.
	/// </summary>
	public bool IsLanded() {
		int landed=0;
		if (frontWheels[0].isGrounded) {
			landed++;
		}
		if (frontWheels[1].isGrounded) {
			landed++;
		}
		if (rearWheels[0].isGrounded) {
			landed++;
		}
		if (rearWheels[1].isGrounded) {
			landed++;
		}
		return (throttle<=0.1f&&landed>=3&&takeOffPower<=0.05f&&!crashed);
	}

	/// <summary>
	/// Hides and freezes the plane and mutes the engine loops; TurnOn undoes everything but the
	/// volumes, which the sound code fades back in.
	/// </summary>
	public void TurnOff() {
		collider.enabled = false;
		rigidbody.isKinematic = true;
		Renderer[] ppRenderers=GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in ppRenderers) {
			rend.enabled=false;
		}
		idleSound.volume=0;
		flySound.volume=0;
		takeOffSound.volume=0;
		landSound.volume=0;
	}

	public void TurnOn() {
		turnOffProtect=true;
		collider.enabled = true;
		rigidbody.isKinematic = false;
		Renderer[] ppRenderers=GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in ppRenderers) {
			rend.enabled=true;
		}
	}

	/// <summary>
	/// In constant contact, pushing the nose into the ground with throttle above 0.3 crashes the
	/// plane. After a soft crash, speed bleeds off by 0.3 per second while contact lasts.
	/// </summary>
	void OnCollisionStay(Collision col) {
		if (turnOffProtect) {
			return;
		}
		if (!crashed) {
			Vector3 ppNormal=Vector3.zero;
			RaycastHit hit;
			Vector3 ppPosition=transform.position;
			if (col.contacts.Length>0) {
				ppPosition=col.contacts[0].point;
			}
			if (Physics.Raycast(ppPosition+Vector3.up, -Vector3.up, out hit, 5)) {
				ppNormal=hit.normal;
			}
			else {
				ppNormal=Vector3.up;
			}
			if (Vector3.Dot(transform.forward, ppNormal)<-0.2f&&throttle>0.3f) {
				Crash(true);
			}
		}
		else {
			if (!rigidbody.isKinematic) {
				rigidbody.velocity=Vector3.MoveTowards(rigidbody.velocity, Vector3.zero, Time.deltaTime*0.3f);
			}
		}
	}

}
