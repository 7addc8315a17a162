// Stand-in for part of the Unity engine: the math types the scripts use, with the arithmetic handed on
// to System.Numerics.
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 right => new Vector3(1, 0, 0);

		/// <summary>
		/// Any index other than 0 or 1 reads and writes z in this stub, unlike Unity, which throws
		/// IndexOutOfRangeException for an index outside 0 to 2.
		/// </summary>
		public float this[int i]
		{
			get { return i == 0 ? x : i == 1 ? y : z; }
			set { if(i == 0) x = value; else if(i == 1) y = value; else z = value; }
		}

		public float magnitude => ((N.Vector3)this).Length();
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => N.Vector3.Lerp(a, b, Mathf.Clamp01(t));

		public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
		public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
		public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;
		public static Vector3 operator /(Vector3 a, float d) => (N.Vector3)a / d;
		public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
	}

	public struct Quaternion
	{
		N.Quaternion q;

		Quaternion(N.Quaternion q) { this.q = q; }

		public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

		static N.Quaternion Turn(N.Vector3 axis, float degrees) => N.Quaternion.CreateFromAxisAngle(axis, degrees * Mathf.Deg2Rad);

		/// <summary>Turns about z, then about x, then about y, as Unity does.</summary>
		public static Quaternion Euler(float x, float y, float z) => new Quaternion(Turn(N.Vector3.UnitY, y) * Turn(N.Vector3.UnitX, x) * Turn(N.Vector3.UnitZ, z));
		public static Quaternion Euler(Vector3 angles) => Euler(angles.x, angles.y, angles.z);

		public static Quaternion Inverse(Quaternion r) => new Quaternion(N.Quaternion.Inverse(r.q));
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));

		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			N.Vector3 a = N.Vector3.Normalize(from), b = N.Vector3.Normalize(to);
			float d = N.Vector3.Dot(a, b);
			if(d < -0.99999f) {
				// Opposite directions: half a turn about any axis square to them.
				N.Vector3 axis = N.Vector3.Cross(a, System.Math.Abs(a.X) < 0.9f ? N.Vector3.UnitX : N.Vector3.UnitY);
				return new Quaternion(Turn(N.Vector3.Normalize(axis), 180.0f));
			}
			return new Quaternion(N.Quaternion.Normalize(new N.Quaternion(N.Vector3.Cross(a, b), 1.0f + d)));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
		public static Vector3 operator *(Quaternion r, Vector3 v) => N.Vector3.Transform(v, r.q);
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)(System.Math.PI / 180.0);
		public static float Min(float a, float b) => System.Math.Min(a, b);
		public static float Max(float a, float b) => System.Math.Max(a, b);
		public static float Abs(float f) => System.Math.Abs(f);
		public static float Sign(float f) => f >= 0.0f ? 1.0f : -1.0f;
		public static float Sin(float f) => System.MathF.Sin(f);
		public static float Cos(float f) => System.MathF.Cos(f);
		public static float Clamp01(float f) => System.Math.Clamp(f, 0.0f, 1.0f);

		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = t * t * (3.0f - 2.0f * t);
			return from + (to - from) * t;
		}
	}

	public static class Random
	{
		static readonly System.Random s_random = new System.Random();

		public static float value => (float)s_random.NextDouble();
		public static float Range(float min, float max) => min + (max - min) * value;

		public static Vector3 onUnitSphere
		{
			get {
				// A point taken evenly inside the ball, pushed out to its surface.
				N.Vector3 v;
				do {
					v = new N.Vector3(Range(-1.0f, 1.0f), Range(-1.0f, 1.0f), Range(-1.0f, 1.0f));
				} while(v.LengthSquared() > 1.0f || v.LengthSquared() < 1e-6f);
				return N.Vector3.Normalize(v);
			}
		}
	}
}
