/*
 * Runs each test on a scene freshly built by Program.Build, after Clear has destroyed every object
 * left in the scene and reset the static settings that the commands change. Tests drive the frames
 * either through Program.Run, whose commands must all be known, or by calling Engine.Step
 * directly. They then check the plane's pose, speed, sounds, gates, crash and respawn, as well as
 * the camera, the gauge and the marker. Time.time keeps running from test to test, so each test
 * compares only times taken within itself.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object=UnityEngine.Object;

/// <summary>
/// The jobs, each on a new scene from the example and driven by its commands. The tests share the
/// engine's static state, so they run one at a time, in this one class.
/// </summary>
public class JobTests {

	PlaneController plane;

	/// <summary>
	/// xUnit makes a new instance for each test, so this runs before every one of them.
	/// </summary>
	public JobTests () {
		Clear();
		Program.Build();
		plane=Program.plane;
	}

	// Static state outlives a scene, as it does in the engine.
	static void Clear () {
		// Every object, children included, is listed first; destroying a parent already takes its
		// children out, and Destroy skips an object no longer in the scene, so none gets OnDestroy
		// twice.
		foreach (GameObject old in Object.FindObjectsOfType<GameObject>()) {
			Object.Destroy(old);
		}
		PlaneController.crashed=false;
		PlaneController.verticalTilt=PlaneController.horizontalTilt=0;
		PlaneController.cameraMode=0;
		GameManager.controlType=null;
		Input.acceleration=Vector3.zero;
	}

	static void Run (params string[] commands) {
		foreach (string command in commands) {
			Assert.True(Program.Run(command));
		}
	}

	/// <summary>
	/// Full throttle for 2 s (100 frames), then the nose up for 0.5 s, then level flight.
	/// </summary>
	static void TakeOff () {
		Run("throttle 1", "wait 2", "tilt -0.3 0", "wait 0.5", "tilt 0 0");
	}

	static void Near (Vector3 expected, Vector3 actual, float tolerance) {
		Assert.True(Vector3.Distance(expected, actual)<=tolerance, expected+" wanted, "+actual+" found");
	}

	/// <summary>
	/// The forward speed in the plane's frame, as in the readout.
	/// </summary>
	float Speed => plane.transform.InverseTransformDirection(plane.rigidbody.velocity).z;

	[Fact]
	public void TheExampleAsksForABannerReadsCommandsAndRemovesTheBanner () {
		// The constructor's scene is cleared again because Main builds its own.
		Clear();
		StringWriter output=new StringWriter();
		Console.SetOut(output);
		// wait 1 prints one readout, fly is unknown and prints none, and the end of the input ends
		// Main.
		Console.SetIn(new StringReader("wait 1\nfly\n"));
		Program.Main();
		string[] lines=output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal("AdMob stand-in: banner YOUR_ADMOB_AD_UNIT_ID asked for at BottomCenter", lines[0]);
		// The time is left open because it carries over from earlier tests; distance is the gap to
		// gate 0 over 3, rounded: about 950.8 / 3 = 316.9, giving 317.
		Assert.Matches(@"^t=\S+ throttle=0.00 speed=0.0 altitude=0 distance=317 landed=True crashed=False pos=\(0.0, 1.0, 50.0\) camera=\(0.0, 31.0, -40.0\) gauge=45.0 sound=none chatter=Chatter_[1-9] blades=regular$", lines[1]);
		Assert.Equal(new[] { "unknown command: fly", "AdMob stand-in: banner removed" }, lines.Skip(2));
	}

	[Fact]
	public void HoldingWSpeedsUpAndTheRaisedNoseClimbs () {
		ConstantForce weight=plane.GetComponent<ConstantForce>();
		float fullWeight=weight.force.y;
		Run("hold W 3");
		Assert.Equal(1, PlaneController.throttle);
		Assert.Equal(200, Speed, 1);
		// At full speed the weight force has fallen to zero while the plane still stands at y 1.
		Assert.Equal(0, weight.force.y/fullWeight, 2);
		Assert.Equal(1, plane.transform.position.y, 2);
		Run("tilt -0.5 0", "wait 0.5", "tilt 0 0", "wait 3");
		Assert.True(PlaneController.altitude>5);
		Assert.False(plane.IsLanded());
	}

	/// <summary>
	/// Only accelerometer control with a tilt past the dead zone and unlocked steering turns: 0.04
	/// stays inside the dead zone, touch control ignores the tilt, and the lock holds the course.
	/// </summary>
	[Theory]
	[InlineData("accelerometer", "0.3", false, true)]
	[InlineData("accelerometer", "0.04", false, false)]
	[InlineData("touch", "0.3", false, false)]
	[InlineData("accelerometer", "0.3", true, false)]
	public void TiltingTurnsBeyondTheDeadZone (string control, string tilt, bool locked, bool turns) {
		plane.lockSteering=locked;
		// Calibrating at (0, 0, -1) makes that reading the rest pose, so later tilts count from
		// it.
		Run("control "+control, "accel 0 0 -1", "calibrate");
		TakeOff();
		float x=plane.transform.position.x;
		Run("accel "+tilt+" 0 -1", "wait 1");
		// A turn counts as a sideways drift of more than one unit within the second.
		Assert.Equal(turns, Math.Abs(plane.transform.position.x-x)>1);
	}

	[Fact]
	public void FlyingThroughTheCurrentGateSavesThereAndMakesTheNextCurrent () {
		Checkpoint[] gates=Program.gates;
		Assert.Same(gates[0], Checkpoint.current);
		// The distance readout is the straight gap to the current gate over 3, rounded.
		Assert.Equal(Mathf.Round(Vector3.Distance(plane.transform.position, gates[0].transform.position)/3), PlaneController.distance);
		Run("hold W 3", "tilt -0.5 0", "wait 0.5", "tilt 0 0", "wait 3");
		Assert.Same(gates[1], Checkpoint.current);
		Assert.InRange(PlaneController.distance-Vector3.Distance(plane.transform.position, gates[1].transform.position)/3, -2, 2);
		plane.LoadCheckpoint();
		// Loading goes back to gate 0's saved point, not to gate 1's.
		Assert.Equal(gates[0].transform.position, plane.transform.position);
		// Back in the passed gate: it is not current, so nothing changes.
		Run("wait 0.1");
		Assert.Same(gates[1], Checkpoint.current);
		// With the plane inside gate 1 the next frame passes it, and since gate 1 leads nowhere,
		// no gate is current afterwards.
		plane.transform.position=gates[1].transform.position;
		Run("wait 0.1");
		Assert.Null(Checkpoint.current);
	}

	[Fact]
	public void DivingInIsAHardCrashAndTheSavedPointComesBack4SecondsLater () {
		Run("throttle 1", "wait 2", "tilt -0.5 0", "wait 0.5", "tilt 0 0", "wait 2", "tilt 1 0");
		// Runs up to 3 s of the dive and stops on the frame of the crash.
		for (int i=0; i<150&&!PlaneController.crashed; i++) {
			Engine.Step();
		}
		Run("tilt 0 0");
		Assert.True(PlaneController.crashed);
		// Every renderer is hidden except the smoke's, which stays on.
		Assert.All(plane.GetComponentsInChildren<Renderer>(), r => Assert.Equal(r.transform==plane.crashParticles[0].transform, r.enabled));
		Assert.True(plane.rigidbody.isKinematic);
		// The clone is added last to the scene, so the last Wreck is the debris, not the prefab
		// far below.
		GameObject debris=Object.FindObjectsOfType<GameObject>().Last(g => g.name=="Wreck");
		Assert.NotSame(plane.crashedModel, debris);
		// The debris carries on with the plane's velocity at the moment of the crash.
		Assert.Equal(plane.rigidbody.velocity, debris.GetComponentInChildren<Rigidbody>().velocity);
		int steps=0;
		for (; PlaneController.crashed&&steps<250; steps++) {
			Engine.Step();
		}
		// 4 s at 0.02 s a frame is 200 frames; the one spare frame allows for the float sum of
		// Time.time passing the wait's end a frame late.
		Assert.InRange(steps, 200, 201);
		Near(Program.gates[0].transform.position, plane.transform.position, 0.1f);
		Assert.All(plane.GetComponentsInChildren<Renderer>(), r => Assert.True(r.enabled));
	}

	[Fact]
	public void TouchingTheGroundSlowlyIsASoftCrashAndTheRespawnStandsOnTheRunway () {
		// Contacts are ignored for the first second.
		plane.transform.position=new Vector3(200, 0.5f, 50);
		Run("wait 0.1");
		Assert.False(PlaneController.crashed);
		plane.transform.position=new Vector3(0, 1, 50);
		// Back at rest, 1.5 s at 0.3 throttle brings the forward speed to 30.
		Run("throttle 0.3", "wait 1.5");
		Assert.False(PlaneController.crashed);
		// Dropping 0.5 over the ground puts the box bottom on the ground's top, and this contact
		// now comes after the first second.
		plane.transform.position+=new Vector3(200, -0.5f, 0);
		Engine.Step();
		Assert.True(PlaneController.crashed);
		Assert.Equal(30, Speed, 1);
		Assert.True(plane.crashParticles[0].isPlaying);
		// Unlike the dive, the soft crash leaves the body moving under physics.
		Assert.False(plane.rigidbody.isKinematic);
		// The respawn comes between 3.9 and 4.1 s after the crash.
		Run("wait 3.9");
		Assert.True(PlaneController.crashed);
		Run("wait 0.2");
		Assert.False(PlaneController.crashed);
		// The respawn point is one unit above the plane's starting point on the runway.
		Near(new Vector3(0, 2, 50), plane.transform.position, 0.1f);
		Assert.False(plane.crashParticles[0].isPlaying);
	}

	[Fact]
	public void StoppingOnTheRunwayLandsAndLiftingItOffDoesNot () {
		Run("hold W 1");
		Assert.False(plane.IsLanded());
		// Full brake for 2 s and then 6 s more bring the plane to a stop.
		Run("hold S 2", "wait 6");
		Assert.True(plane.IsLanded());
		// Five units up puts the runway beyond the wheels' 0.7 reach.
		plane.transform.position+=Vector3.up*5;
		Assert.False(plane.IsLanded());
	}

	[Fact]
	public void TurnedOffThePlaneHidesAndStaysAndTurnedOnFliesOn () {
		TakeOff();
		Run("off");
		Assert.All(plane.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
		// Off also disables the plane's own collider and silences all four loops.
		Assert.False(plane.collider.enabled);
		Assert.Equal(0, plane.takeOffSound.volume+plane.landSound.volume+plane.flySound.volume+plane.idleSound.volume);
		Vector3 stopped=plane.transform.position;
		Run("wait 1");
		Assert.Equal(stopped, plane.transform.position);
		Run("on", "wait 1");
		Assert.All(plane.GetComponentsInChildren<Renderer>(), r => Assert.True(r.enabled));
		// Flying on, it covers more than 150 units in the second, so its speed came back.
		Assert.True(plane.transform.position.z>stopped.z+150);
	}

	[Fact]
	public void TheCameraChasesFromEachModesOffset () {
		Transform camera=Camera.main.transform;
		TakeOff();
		// Modes 0 and 1 chase smoothly and are checked within 5 units; mode 2 takes its place at
		// once, 50 ahead and 5 up in the plane's frame, looking back at the plane.
		Run("camera 1", "wait 3");
		Near(new Vector3(0, 45, -130), plane.transform.InverseTransformPoint(camera.position), 5);
		Run("camera 2", "wait 0.02");
		Near(new Vector3(0, 5, 50), plane.transform.InverseTransformPoint(camera.position), 0.01f);
		Near((plane.transform.position-camera.position).normalized, camera.forward, 0.001f);
		Run("camera 0", "wait 3");
		Near(new Vector3(0, 30, -90), plane.transform.InverseTransformPoint(camera.position), 5);
	}

	[Fact]
	public void TheEngineLoopsFollowTheFlight () {
		Run("throttle 1", "wait 0.1");
		// The start clip begins within the first 0.1 s of throttle.
		Assert.True(plane.startSound.isPlaying);
		Assert.True(plane.startSound.pitch>0.4f);
		Run("wait 0.2");
		Assert.True(plane.takeOffSound.volume>0);
		Assert.Equal(0, plane.idleSound.volume);
		Run("wait 3");
		Assert.Equal(1, plane.idleSound.volume);
		Assert.Equal(0, plane.takeOffSound.volume);
		// Slowing from above take-off speed on the runway.
		Run("throttle 0.5", "wait 0.1");
		Assert.Equal(0.1f, plane.landSound.volume, 3);
		Run("throttle 1", "wait 1", "tilt -0.5 0", "wait 0.5", "tilt 0 0", "wait 1");
		Assert.Equal(1, plane.flySound.volume);
		Assert.Equal(1.2f, plane.flySound.pitch, 1);
	}

	[Fact]
	public void ChatterPlaysEachClipAtRandomButNotOverAnother () {
		AudioSource radio=PlaneController.chatterSource;
		AudioClip first=radio.clip;
		Run("chatter");
		// A call made while a clip plays keeps the same clip.
		Assert.Same(first, radio.clip);
		Run("wait 2");
		Assert.False(radio.isPlaying);
		// Each round stops the radio first so the call can pick again; 200 rounds find all nine
		// names, Chatter_1 to Chatter_9.
		string[] names=Enumerable.Range(0, 200).Select(i => { radio.Stop(); PlaneController.PlayChatter(); return radio.clip.name; }).Distinct().ToArray();
		Assert.Equal(Enumerable.Range(1, 9).Select(n => "Chatter_"+n), names.OrderBy(n => n));
	}

	[Fact]
	public void ThePropellerGearRudderAndFlapsFollowTheFlight () {
		// Only the blurred groups spin now, each at its own speed.
		plane.regularBladeSpeed=0;
		Vector3 legDown=plane.wheels[0].localPosition;
		// The flap's and rudder's rest angles, kept as forward vectors to compare later turns
		// against.
		Vector3 flap=Quaternion.Euler(new Vector3(0, -25, 0))*Vector3.forward;
		Vector3 rudder=Quaternion.AngleAxis(-30, Vector3.right)*Vector3.forward;
		// At rest there is no take-off power, so the tilts move nothing.
		Run("tilt -0.3 0.5", "wait 0.02");
		Near(flap, plane.leftFlap.localRotation*Vector3.forward, 0.001f);
		Near(rudder, plane.rudder.localRotation*Vector3.forward, 0.001f);
		TakeOff();
		Run("tilt -0.3 0.5", "wait 0.02");
		// After take-off the nose-up tilt pitches the left flap by 13.5 degrees on top of its rest
		// angle.
		Near(Quaternion.Euler(new Vector3(13.5f, -25, 0))*Vector3.forward, plane.leftFlap.localRotation*Vector3.forward, 0.001f);
		Assert.True(Vector3.Distance(rudder, plane.rudder.localRotation*Vector3.forward)>0.1f);
		Run("tilt 0 0", "wait 1");
		Assert.NotEqual(legDown, plane.wheels[0].localPosition);
		foreach (Transform[] group in new[] { plane.blurBlades1, plane.blurBlades2 }) {
			// Waits up to 10 s for each blurred group to show, then checks that it turns and is
			// the only group shown.
			for (int i=0; i<100&&!group[0].parent.gameObject.activeSelf; i++) {
				Run("wait 0.1");
			}
			Vector3 blade=group[0].localRotation*Vector3.up;
			Run("wait 0.1");
			Assert.NotEqual(blade, group[0].localRotation*Vector3.up);
			Assert.Single(new[] { plane.regularBlades, plane.blurBlades1, plane.blurBlades2 }, g => g[0].parent.gameObject.activeSelf);
		}
		Run("throttle 0.5", "wait 2");
		Assert.Equal(legDown, plane.wheels[0].localPosition);
	}

	[Theory]
	[InlineData("0", "45.0")]
	[InlineData("1", "-225.0")]
	[InlineData("1.2", "-225.0")]
	public void TheGaugeNeedleFollowsTheThrottle (string throttle, string angle) {
		Run("throttle "+throttle);
		// Copying the wanted throttle in skips the easing, so a single frame sets the needle.
		PlaneController.throttle=PlaneController.idealThrottle;
		Engine.Step();
		// Throttle 0 reads 45 degrees, 1 reads -225, and 1.2 reads the same as 1.
		Assert.Contains(" gauge="+angle+" ", Program.Readout());
	}

	[Fact]
	public void TheMarkerSpinsBobsAndPulses () {
		Transform marker=Object.FindObjectsOfType<Cross>()[0].transform;
		Quaternion turned=marker.localRotation;
		Run("wait 1");
		// One second of spin is 120 degrees about the up axis.
		Near(Quaternion.AngleAxis(120, Vector3.up)*turned*Vector3.forward, marker.localRotation*Vector3.forward, 0.001f);
		// Time has moved one step past the last Update, so the wave is taken one frame back.
		float wave=Mathf.Sin((Time.time-Time.deltaTime)*6);
		Near(new Vector3(0, 50+0.3f*wave, 0), marker.localPosition, 0.001f);
		// Each axis of the scale is 3.2 plus the wave, times the square root of 3.
		Near(Vector3.one*(3.2f+wave)*Vector3.one.magnitude, marker.localScale, 0.001f);
	}
}
