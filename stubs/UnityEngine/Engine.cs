// A stand-in of the Unity engine's player loop, time, input, randomness and sound, written from the calls
// of the game's scripts and the example. It plays nothing aloud: a source only keeps time against its clip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {

	/// <summary>
	/// The host's one call: Engine.Step runs one frame of the scene.
	/// </summary>
	public static class Engine {
		internal static List<(MonoBehaviour owner, IEnumerator routine)> routines=new List<(MonoBehaviour, IEnumerator)>();
		static HashSet<MonoBehaviour> started=new HashSet<MonoBehaviour>();

		public static void Step() {
			// Scripts new to the scene wake and start before their first update.
			MonoBehaviour[] fresh=Object.FindObjectsOfType<MonoBehaviour>().Where(started.Add).ToArray();
			foreach (string message in new[] { "Awake", "Start" }) {
				foreach (MonoBehaviour script in fresh) {
					script.Send(message);
				}
			}
			Send("FixedUpdate");
			Physics.Step();
			Send("Update");
			foreach (var (owner, routine) in routines.ToArray()) {
				if (!(routine.Current is WaitForSeconds wait&&Time.time<wait.until)&&!routine.MoveNext()) {
					routines.Remove((owner, routine));
				}
			}
			Send("LateUpdate");
			Time.time+=Time.deltaTime;
		}

		static void Send(string message) {
			foreach (GameObject g in GameObject.scene.ToArray()) {
				g.SendMessage(message);
			}
		}
	}

	public static class Time {
		public static float deltaTime=0.02f;
		public static float time;
	}

	public enum KeyCode { None, W, S }

	public static class Input {
		// Both set by the host.
		public static KeyCode held;
		public static Vector3 acceleration;

		public static bool GetKey(KeyCode key) => key==held;
	}

	public static class Random {
		static System.Random generator=new System.Random();

		public static int Range(int min, int max) => generator.Next(min, max);
	}

	public static class Screen {
		public static int sleepTimeout;
	}

	public static class SleepTimeout {
		// The screen never dims.
		public const int NeverSleep=-1;
	}

	public static class Resources {
		/// <summary>
		/// Loads a WAV clip from Resources beside the program; null when there is none.
		/// </summary>
		public static T Load<T>(string path) where T : Object {
			string file=Path.Combine(AppContext.BaseDirectory, "Resources", path+".wav");
			if (!File.Exists(file)) {
				return null;
			}
			byte[] wav=File.ReadAllBytes(file);
			// The samples follow the 44-byte header; its fields give the sample size, channels and rate.
			return AudioClip.Create(Path.GetFileName(path), (wav.Length-44)/BitConverter.ToInt16(wav, 32), BitConverter.ToInt16(wav, 22), BitConverter.ToInt32(wav, 24), false) as T;
		}
	}

	public class AudioClip : Object {
		public float length;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name=name, length=(float)lengthSamples/frequency };
		}
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public float volume=1;
		public float pitch=1;
		float startTime=-1;

		public float time => startTime<0 ? 0 : Time.time-startTime;
		public bool isPlaying => clip!=null&&startTime>=0&&time<clip.length;

		public void Play() {
			startTime=Time.time;
		}

		public void Stop() {
			startTime=-1;
		}
	}
}
