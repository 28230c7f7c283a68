// A stand-in of the Unity engine's math, written from the calls of the game's scripts: left-handed,
// y up, z forward, angles in degrees. System.Numerics does the quaternion work.
using System;
using N=System.Numerics;

namespace UnityEngine {

	/// <summary>
	/// A point or direction in world units.
	/// </summary>
	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x=x; this.y=y; this.z=z;
		}

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);

		/// <summary>
		/// Any index other than 0 or 1 reads and writes z in this stub, whereas Unity throws
		/// IndexOutOfRangeException for an index outside 0 to 2.
		/// </summary>
		public float this[int i] {
			get { return i==0 ? x : i==1 ? y : z; }
			set { if (i==0) x=value; else if (i==1) y=value; else z=value; }
		}
		public float magnitude => (float)Math.Sqrt(Dot(this, this));
		/// <summary>
		/// Only an exactly zero vector gives zero here; Unity also returns zero for a magnitude at
		/// or below 1e-5.
		/// </summary>
		public Vector3 normalized => magnitude>0 ? this/magnitude : zero;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x+b.x, a.y+b.y, a.z+b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x-b.x, a.y-b.y, a.z-b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x*f, a.y*f, a.z*f);
		public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x/f, a.y/f, a.z/f);

		public static float Dot(Vector3 a, Vector3 b) => a.x*b.x+a.y*b.y+a.z*b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y*b.z-a.z*b.y, a.z*b.x-a.x*b.z, a.x*b.y-a.y*b.x);
		public static float Distance(Vector3 a, Vector3 b) => (a-b).magnitude;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a+(b-a)*Mathf.Clamp01(t);

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 toTarget=target-current;
			float distance=toTarget.magnitude;
			return distance<=maxDistanceDelta ? target : current+toTarget/distance*maxDistanceDelta;
		}

		public override string ToString() => FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");

		internal N.Vector3 Raw => new N.Vector3(x, y, z);
		internal static Vector3 Of(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
	}

	/// <summary>
	/// A rotation; a*b turns by b, then by a.
	/// </summary>
	public struct Quaternion {
		public float x, y, z, w;

		public static Quaternion identity => Of(N.Quaternion.Identity);

		public static Quaternion AngleAxis(float angle, Vector3 axis) => Of(N.Quaternion.CreateFromAxisAngle(axis.normalized.Raw, angle*Mathf.Deg2Rad));
		// Turns about z, then x, then y.
		public static Quaternion Euler(Vector3 euler) => AngleAxis(euler.y, Vector3.up)*AngleAxis(euler.x, Vector3.right)*AngleAxis(euler.z, Vector3.forward);
		public static Quaternion Inverse(Quaternion q) => Of(N.Quaternion.Inverse(q.Raw));
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => Of(N.Quaternion.Slerp(a.Raw, b.Raw, Mathf.Clamp01(t)));

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
			float angle=2*(float)Math.Acos(Math.Min(1, Math.Abs(N.Quaternion.Dot(from.Raw, to.Raw))))*Mathf.Rad2Deg;
			return angle<=maxDegreesDelta ? to : Of(N.Quaternion.Slerp(from.Raw, to.Raw, maxDegreesDelta/angle));
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
			Vector3 z=forward.normalized;
			Vector3 x=Vector3.Cross(up, z).normalized;
			Vector3 y=Vector3.Cross(z, x);
			// The rows are where the local right, up and forward axes point.
			return Of(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(x.x, x.y, x.z, 0, y.x, y.y, y.z, 0, z.x, z.y, z.z, 0, 0, 0, 0, 1)));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => Of(a.Raw*b.Raw);
		public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.Of(N.Vector3.Transform(v.Raw, q.Raw));

		N.Quaternion Raw => new N.Quaternion(x, y, z, w);
		static Quaternion Of(N.Quaternion q) => new Quaternion { x=q.X, y=q.Y, z=q.Z, w=q.W };
	}

	public static class Mathf {
		public const float Deg2Rad=(float)Math.PI/180;
		public const float Rad2Deg=180/(float)Math.PI;

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Abs(float f) => Math.Abs(f);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Max(float a, float b) => Math.Max(a, b);
		// Halves round to the even neighbour.
		public static float Round(float f) => (float)Math.Round(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
		public static float Clamp01(float value) => Clamp(value, 0, 1);
		public static float Lerp(float a, float b, float t) => a+(b-a)*Clamp01(t);

		public static float MoveTowards(float current, float target, float maxDelta) {
			return Math.Abs(target-current)<=maxDelta ? target : current+Math.Sign(target-current)*maxDelta;
		}
	}
}
