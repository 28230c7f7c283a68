// A stand-in of the Unity engine's physics, written from the calls of the game's scripts: plain bodies
// without gravity of their own, axis-aligned boxes that bodies rest on, triggers and downward wheels.
using System.Collections.Generic;

namespace UnityEngine {

	public enum ForceMode { Force }

	public class Rigidbody : Component {
		public float mass=1;
		public float angularDrag;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public Vector3 centerOfMass;
		public bool isKinematic;
		internal Vector3 force;
		internal Vector3 torque;

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) {
			this.force+=force;
			AddTorque(Vector3.Cross(position-(transform.position+transform.rotation*centerOfMass), force), mode);
		}

		public void AddTorque(Vector3 torque, ForceMode mode) {
			this.torque+=torque;
		}
	}

	public class ConstantForce : Component {
		public Vector3 force;
	}

	public class Collider : Component {
		public bool enabled=true;
	}

	/// <summary>
	/// An axis-aligned box of the given size around its transform.
	/// </summary>
	public class BoxCollider : Collider {
		public Vector3 size;
		public bool isTrigger;

		internal Vector3 min => transform.position-size/2;
		internal Vector3 max => transform.position+size/2;

		internal bool Contains(Vector3 point) {
			Vector3 low=min, high=max;
			for (int i=0; i<3; i++) {
				if (point[i]<low[i]||point[i]>high[i]) {
					return false;
				}
			}
			return true;
		}
	}

	public struct WheelHit {
		public Vector3 point;
	}

	/// <summary>
	/// A wheel that touches what lies below it within its radius and suspension.
	/// </summary>
	public class WheelCollider : Component {
		public float radius;
		public float suspensionDistance;
		public float steerAngle;

		public bool isGrounded => GetGroundHit(out _);

		public bool GetGroundHit(out WheelHit hit) {
			bool found=Physics.Raycast(transform.position, -Vector3.up, out RaycastHit ray, radius+suspensionDistance);
			hit=new WheelHit { point=ray.point };
			return found;
		}
	}

	public struct ContactPoint {
		public Vector3 point;
	}

	public class Collision {
		public Transform transform;
		public ContactPoint[] contacts;
	}

	public struct RaycastHit {
		public Vector3 point;
		public Vector3 normal;
		public Transform transform;
	}

	public static class Physics {
		// The pairs of a body's box and another box that touched on the last step.
		static HashSet<(BoxCollider, BoxCollider)> touching=new HashSet<(BoxCollider, BoxCollider)>();

		/// <summary>
		/// Finds the nearest enabled solid box along the ray, leaving out a box that the ray starts in.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) {
			hit=new RaycastHit();
			direction=direction.normalized;
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>()) {
				if (!box.enabled||box.isTrigger||box.Contains(origin)) {
					continue;
				}
				Vector3 low=box.min, high=box.max;
				float near=0;
				float far=maxDistance;
				int axis=0;
				for (int i=0; i<3&&near<=far; i++) {
					if (direction[i]==0) {
						if (origin[i]<low[i]||origin[i]>high[i]) {
							near=far+1;
						}
						continue;
					}
					float a=(low[i]-origin[i])/direction[i];
					float b=(high[i]-origin[i])/direction[i];
					if (Mathf.Min(a, b)>near) {
						near=Mathf.Min(a, b);
						axis=i;
					}
					far=Mathf.Min(far, Mathf.Max(a, b));
				}
				if (near<=far) {
					maxDistance=near;
					Vector3 normal=Vector3.zero;
					normal[axis]=direction[axis]>0 ? -1 : 1;
					hit=new RaycastHit { point=origin+direction*near, normal=normal, transform=box.transform };
				}
			}
			return hit.transform!=null;
		}

		// Moves each free body by its forces over its mass, then sets it back on top of the boxes it sinks into.
		internal static void Step() {
			HashSet<(BoxCollider, BoxCollider)> now=new HashSet<(BoxCollider, BoxCollider)>();
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
				ConstantForce constant=body.GetComponent<ConstantForce>();
				if (!body.isKinematic) {
					Vector3 force=body.force+(constant!=null ? constant.force : Vector3.zero);
					body.velocity+=force/body.mass*Time.deltaTime;
					body.angularVelocity=(body.angularVelocity+body.torque/body.mass*Time.deltaTime)*Mathf.Clamp01(1-body.angularDrag*Time.deltaTime);
					body.transform.position+=body.velocity*Time.deltaTime;
					float turn=body.angularVelocity.magnitude*Time.deltaTime*Mathf.Rad2Deg;
					if (turn>0) {
						body.transform.rotation=Quaternion.AngleAxis(turn, body.angularVelocity)*body.transform.rotation;
					}
					Touch(body, now);
				}
				body.force=body.torque=Vector3.zero;
			}
			touching=now;
		}

		static void Touch(Rigidbody body, HashSet<(BoxCollider, BoxCollider)> now) {
			BoxCollider own=body.GetComponent<BoxCollider>();
			if (own==null||!own.enabled) {
				return;
			}
			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>()) {
				Vector3 low=box.min, high=box.max, ownLow=own.min, ownHigh=own.max;
				bool apart=false;
				for (int i=0; i<3; i++) {
					// Resting exactly on a top counts as touching.
					apart|=ownLow[i]>high[i]+0.01f||ownHigh[i]<low[i];
				}
				if (box==own||!box.enabled||apart||!now.Add((own, box))) {
					continue;
				}
				bool entered=!touching.Contains((own, box));
				if (box.isTrigger) {
					if (entered) {
						box.gameObject.SendMessage("OnTriggerEnter", own);
					}
					continue;
				}
				body.transform.position+=Vector3.up*Mathf.Max(0, high.y-ownLow.y);
				if (body.velocity.y<0) {
					body.velocity.y=0;
				}
				Vector3 point=body.transform.position;
				point.y=high.y;
				Collision collision=new Collision { transform=box.transform, contacts=new[] { new ContactPoint { point=point } } };
				body.gameObject.SendMessage(entered ? "OnCollisionEnter" : "OnCollisionStay", collision);
			}
		}
	}
}
