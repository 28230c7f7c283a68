// A stand-in of the Unity engine's scene objects, written from the calls of the game's scripts and the
// example: every game object made is in the one scene until it is destroyed.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		public string name;

		public static T[] FindObjectsOfType<T>() where T : Object {
			// Inactive objects are found too, unlike Unity, which leaves them out.
			return GameObject.scene.SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();
		}

		/// <summary>
		/// Clones a game object with its children and components into the scene.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			// Only a game object can be cloned here, and its scripts wake at the next Engine.Step;
			// Unity calls Awake on the clone at once.
			GameObject clone=Clone((GameObject)original, null);
			clone.transform.position=position;
			clone.transform.rotation=rotation;
			return clone;
		}

		static GameObject Clone(GameObject original, Transform parent) {
			GameObject clone=new GameObject(original.name);
			clone.tag=original.tag;
			clone.activeSelf=original.activeSelf;
			clone.components=original.components.Select(c => (Component)c.MemberwiseClone()).ToList();
			clone.components.ForEach(c => c.gameObject=clone);
			clone.transform=clone.GetComponent<Transform>();
			clone.transform.parent=parent;
			foreach (Transform child in original.transform.children.ToArray()) {
				Clone(child.gameObject, clone.transform);
			}
			return clone;
		}

		/// <summary>
		/// Takes a game object and its children out of the scene and sends them OnDestroy.
		/// </summary>
		public static void Destroy(Object obj) {
			// Removal is immediate here; Unity destroys at the end of the frame.
			foreach (Transform t in ((GameObject)obj).transform.family.ToArray()) {
				if (GameObject.scene.Remove(t.gameObject)) {
					Engine.routines.RemoveAll(r => r.owner.gameObject==t.gameObject);
					t.gameObject.SendMessage("OnDestroy");
				}
			}
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> scene=new List<GameObject>();
		internal List<Component> components=new List<Component>();
		public Transform transform;
		public string tag;
		public bool activeSelf=true;

		public GameObject(string name) {
			this.name=name;
			transform=AddComponent<Transform>();
			scene.Add(this);
		}

		/// <summary>
		/// Awake waits for the next Engine.Step here, whereas Unity calls it inside AddComponent on
		/// an active object.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() {
			T component=new T { gameObject=this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => transform.family.SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

		/// <summary>
		/// Only the flag changes; Unity also sends OnDisable or OnEnable and stops updating an
		/// inactive object.
		/// </summary>
		public void SetActive(bool value) {
			activeSelf=value;
		}

		internal void SendMessage(string message, params object[] args) {
			foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToArray()) {
				script.Send(message, args);
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Collider collider => GetComponent<Collider>();

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	public enum Space { Self }

	/// <summary>
	/// Position, rotation and scale, local to the parent; world poses follow the parent chain (scale aside).
	/// </summary>
	public class Transform : Component {
		/// <summary>
		/// This plain field keeps the local position when set, whereas Unity's parent setter keeps
		/// the world position.
		/// </summary>
		public Transform parent;
		public Vector3 localPosition;
		public Quaternion localRotation=Quaternion.identity;
		public Vector3 localScale=Vector3.one;

		public Vector3 position {
			get { return parent==null ? localPosition : parent.position+parent.rotation*localPosition; }
			set { localPosition=parent==null ? value : parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parent==null ? localRotation : parent.rotation*localRotation; }
			set { localRotation=parent==null ? value : Quaternion.Inverse(parent.rotation)*value; }
		}
		public Vector3 localEulerAngles {
			set { localRotation=Quaternion.Euler(value); }
		}
		public Vector3 forward => rotation*Vector3.forward;
		public Vector3 up => rotation*Vector3.up;
		public Vector3 right => rotation*Vector3.right;

		internal IEnumerable<Transform> children => GameObject.scene.Select(g => g.transform).Where(t => t.parent==this);
		// This transform and all below it.
		internal IEnumerable<Transform> family => children.SelectMany(c => c.family).Prepend(this);

		public Transform FindChild(string name) => children.FirstOrDefault(c => c.gameObject.name==name);
		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation)*direction;
		public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation)*(point-position);

		public void Rotate(Vector3 eulers, Space relativeTo) {
			localRotation=localRotation*Quaternion.Euler(eulers);
		}
	}

	public class MonoBehaviour : Component {
		// Calls the script's method of that name, as the engine's messages do.
		internal void Send(string message, params object[] args) {
			GetType().GetMethod(message, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)?.Invoke(this, args);
		}

		public void StartCoroutine(IEnumerator routine) {
			// Runs at once up to its first yield, as the engine does.
			if (routine.MoveNext()) {
				Engine.routines.Add((this, routine));
			}
		}
	}

	public class WaitForSeconds {
		internal float until;

		public WaitForSeconds(float seconds) {
			until=Time.time+seconds;
		}
	}

	public class Camera : Component {
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag=="MainCamera");
	}

	public class Renderer : Component {
		public bool enabled=true;
	}

	public struct Bounds {
		public Vector3 size;
	}

	public class Mesh : Object {
		public Bounds bounds;
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh;
	}

	public class ParticleSystem : Component {
		public bool isPlaying;

		public void Play() {
			isPlaying=true;
		}

		public void Stop() {
			isPlaying=false;
		}
	}
}
