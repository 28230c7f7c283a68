// The start: does the part of a Unity scene and player. It builds the objects that the scene would hold,
// runs the frames on the engine stand-in, takes typed commands and prints the readouts.
using System;
using System.Linq;
using UnityEngine;
using Object=UnityEngine.Object;

public static class Program {

	/// <summary>
	/// Set by Build and read by Readout and the tests; a later Build replaces them without
	/// destroying the objects of the scene before.
	/// </summary>
	public static PlaneController plane;
	public static SpeedGauge gauge;
	public static Checkpoint[] gates;

	/// <summary>
	/// Reads commands until the input ends and prints a readout only after a known command;
	/// destroying the plane at the end also takes out every object under it and sends them
	/// OnDestroy.
	/// </summary>
	public static void Main () {
		Build();
		string line;
		while ((line=Console.ReadLine())!=null) {
			if (Run(line)) {
				Console.WriteLine(Readout());
			}
		}
		Object.Destroy(plane.gameObject);
	}

	/// <summary>
	/// Builds the scene and runs its first frame, in which the scripts start.
	/// </summary>
	public static void Build () {
		// The runway box spans y -20 to 0, x -30 to 30 and z 0 to 3000, so its top is the flying
		// surface at y 0.
		Make("Runway", null, 0, -10, 1500, 60, 20, 3000).tag="RUNWAY";
		// The ground's top is at -10.5+10 = -0.5, half a unit under the runway, and it reaches
		// 10000 each way.
		Make("Ground", null, 0, -10.5f, 0, 20000, 20, 20000);

		// The plane's box is 2 high and centred at y 1, so its bottom rests exactly on the runway
		// top at z 50.
		GameObject body=Make("Plane", null, 0, 1, 50, 10, 2, 12);
		Rigidbody rigidbody=body.AddComponent<Rigidbody>();
		rigidbody.mass=100000;
		rigidbody.angularDrag=4;
		// The stub bodies have no gravity of their own, so this constant force is the weight: the
		// mass of 100000 times 9.81, downwards.
		body.AddComponent<ConstantForce>().force=new Vector3(0, -981000, 0);
		body.AddComponent<AudioSource>();
		body.AddComponent<MeshFilter>().sharedMesh=new Mesh { bounds=new Bounds { size=new Vector3(10, 2, 12) } };
		body.AddComponent<Renderer>();
		plane=body.AddComponent<PlaneController>();
		Transform t=body.transform;
		Make("CenterOfMass", t, 0, 0, 0);
		WheelCollider[] wheels=new WheelCollider[4];
		plane.wheels=new Transform[4];
		plane.wheelsDown=new Transform[4];
		plane.wheelsIn=new Transform[4];
		// Wheel i sits at x -2 for even i and 2 for odd i, and at z 3 for i below 2 and -3
		// otherwise, so 0 and 1 are the front pair and 2 and 3 the rear pair.
		for (int i=0; i<4; i++) {
			float x=i%2==0 ? -2 : 2;
			float z=i<2 ? 3 : -3;
			// Each wheel's origin is at world y 0.5, inside the plane's own box, which the ground
			// ray leaves out; the runway top lies 0.5 below, within radius plus suspension (0.7),
			// so the wheels start grounded.
			wheels[i]=Make("Wheel", t, x, -0.5f, z).AddComponent<WheelCollider>();
			wheels[i].radius=0.4f;
			wheels[i].suspensionDistance=0.3f;
			plane.wheels[i]=Make("Leg", t, x, -0.5f, z).transform;
			plane.wheels[i].gameObject.AddComponent<Renderer>();
			plane.wheelsDown[i]=Make("LegDown", t, x, -0.5f, z).transform;
			// The tucked leg sits at half the x and turns 90 degrees about the forward axis signed
			// by x, so left and right legs fold opposite ways.
			plane.wheelsIn[i]=Make("LegIn", t, x/2, 0, z).transform;
			plane.wheelsIn[i].localRotation=Quaternion.AngleAxis(90, Vector3.forward*x);
		}
		plane.frontWheels=new[] { wheels[0], wheels[1] };
		plane.rearWheels=new[] { wheels[2], wheels[3] };
		Transform propeller=Make("Propeller", t, 0, 0, 6).transform;
		plane.regularBlades=Blades("Regular", propeller);
		plane.blurBlades1=Blades("Blur1", propeller);
		plane.blurBlades2=Blades("Blur2", propeller);
		plane.rudder=Make("Rudder", t, 0, 1.5f, -5).transform;
		plane.leftFlap=Make("LeftFlap", t, -3, 0, -1).transform;
		plane.rightFlap=Make("RightFlap", t, 3, 0, -1).transform;
		GameObject smoke=Make("Smoke", t, 0, 0, 0);
		smoke.AddComponent<Renderer>();
		plane.crashParticles=new[] { smoke.AddComponent<ParticleSystem>() };
		// A prefab is not part of a scene; here it waits far below.
		plane.crashedModel=Make("Wreck", null, 0, -1000, 0);
		// The chain gives the piece both a Rigidbody and a Renderer on the same object.
		Make("Piece", plane.crashedModel.transform, 0, 0, 0).AddComponent<Rigidbody>().gameObject.AddComponent<Renderer>();
		GameObject engine=Make("Engine", t, 0, 0, 5);
		plane.startSound=engine.AddComponent<AudioSource>();
		// 8000 samples at 8000 per second make a one-second clip.
		plane.startSound.clip=AudioClip.Create("Start", 8000, 1, 8000, false);
		plane.takeOffSound=engine.AddComponent<AudioSource>();
		plane.landSound=engine.AddComponent<AudioSource>();
		plane.flySound=engine.AddComponent<AudioSource>();
		plane.idleSound=engine.AddComponent<AudioSource>();

		GameObject camera=Make("Main Camera", null, 0, 30, -40);
		camera.tag="MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<SmoothFollow>();

		gates=new Checkpoint[2];
		// Counting down builds gate 1 before gate 0, so gates[1] is already set when gate 0 takes
		// it as next; gate 0 sits at (0, 40, 1000) and gate 1 at (0, 140, 2000).
		for (int i=1; i>=0; i--) {
			GameObject gate=Make("Gate", null, 0, 40+i*100, 1000+i*1000, 80, 80, 10);
			gate.GetComponent<BoxCollider>().isTrigger=true;
			gates[i]=gate.AddComponent<Checkpoint>();
			gates[i].next=i==0 ? gates[1] : null;
			Make("Marker", gate.transform, 0, 50, 0).AddComponent<Cross>();
		}
		gauge=Make("Gauge", null, 0, 0, 0).AddComponent<SpeedGauge>();
		// This first frame sends Awake and then Start to every script, so gate 0, which no gate
		// leads to, becomes current here.
		Engine.Step();
	}

	static GameObject Make (string name, Transform parent, float x, float y, float z) {
		GameObject made=new GameObject(name);
		made.transform.parent=parent;
		made.transform.localPosition=new Vector3(x, y, z);
		return made;
	}

	// Makes an object with a solid box of the given size.
	static GameObject Make (string name, Transform parent, float x, float y, float z, float width, float height, float length) {
		GameObject made=Make(name, parent, x, y, z);
		made.AddComponent<BoxCollider>().size=new Vector3(width, height, length);
		return made;
	}

	// A blade group under the propeller; the plane shows one group at a time.
	static Transform[] Blades (string name, Transform propeller) {
		Transform group=Make(name, propeller, 0, 0, 0).transform;
		return new[] { 0, 180 }.Select(angle => {
			GameObject blade=Make("Blade", group, 0, 0, 0);
			blade.transform.localRotation=Quaternion.AngleAxis(angle, Vector3.forward);
			blade.AddComponent<Renderer>();
			return blade.transform;
		}).ToArray();
	}

	/// <summary>
	/// Runs one command line; false when the command is not known.
	/// </summary>
	public static bool Run (string line) {
		// Words are split on single spaces, so two spaces in a row make an empty word; a missing
		// argument throws IndexOutOfRangeException and a bad number FormatException, while an
		// empty line reaches the unknown branch.
		string[] words=line.Trim().Split(' ');
		switch (words[0]) {
			case "hold":
				// The key stays held for the whole wait and is released afterwards.
				Input.held=Enum.Parse<KeyCode>(words[1]);
				Wait(float.Parse(words[2]));
				Input.held=KeyCode.None;
				break;
			case "wait": Wait(float.Parse(words[1])); break;
			case "throttle": PlaneController.idealThrottle=float.Parse(words[1]); break;
			case "tilt":
				PlaneController.verticalTilt=float.Parse(words[1]);
				PlaneController.horizontalTilt=float.Parse(words[2]);
				break;
			case "accel": Input.acceleration=new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3])); break;
			case "calibrate": PlaneController.Calibrate(); break;
			case "chatter": PlaneController.PlayChatter(); break;
			case "off": plane.TurnOff(); break;
			case "on": plane.TurnOn(); break;
			case "control": GameManager.controlType=words[1]; break;
			case "camera": PlaneController.cameraMode=int.Parse(words[1]); break;
			default:
				Console.WriteLine("unknown command: "+line);
				return false;
		}
		return true;
	}

	static void Wait (float seconds) {
		// The frame count is the seconds over the 0.02 s step, rounded half to even: wait 1 runs
		// 50 frames, and wait 0.01 gives 0.5 and so runs none.
		for (int i=Mathf.RoundToInt(seconds/Time.deltaTime); i>0; i--) {
			Engine.Step();
		}
	}

	public static string Readout () {
		// This is the forward part of the velocity in the plane's own frame, so sideways and
		// vertical motion leave it unchanged.
		float speed=plane.transform.InverseTransformDirection(plane.rigidbody.velocity).z;
		Quaternion needle=gauge.transform.localRotation;
		// The needle turns about z only, by twice the angle whose half the quaternion holds.
		double angle=2*Math.Atan2(needle.z, needle.w)*Mathf.Rad2Deg;
		AudioSource[] loops={ plane.takeOffSound, plane.landSound, plane.flySound, plane.idleSound };
		// OrderByDescending keeps list order among equal volumes, so in a tie the earlier loop is
		// named; with every volume at zero the sound reads none.
		AudioSource loudest=loops.OrderByDescending(s => s.volume).First();
		string[] loopNames={ "takeoff", "land", "fly", "idle" };
		// Each blade's parent is its group, and the readout names the first group whose object is
		// active; First throws if none is.
		Transform[] groups={ plane.regularBlades[0].parent, plane.blurBlades1[0].parent, plane.blurBlades2[0].parent };
		return FormattableString.Invariant($"t={Time.time:F2} throttle={PlaneController.throttle:F2} speed={speed:F1} altitude={PlaneController.altitude} distance={PlaneController.distance} landed={plane.IsLanded()} crashed={PlaneController.crashed} pos={plane.transform.position} camera={Camera.main.transform.position} gauge={angle:F1}")
			+" sound="+(loudest.volume>0 ? loopNames[Array.IndexOf(loops, loudest)] : "none")
			+" chatter="+(PlaneController.chatterSource.isPlaying ? PlaneController.chatterSource.clip.name : "none")
			+" blades="+groups.First(g => g.gameObject.activeSelf).gameObject.name.ToLower();
	}
}
