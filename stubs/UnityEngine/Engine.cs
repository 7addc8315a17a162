// Stand-in for part of the Unity engine: input, time, screen, log, physics, and the engine's frame loop
// that the host calls.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

		/// <summary>0 for an axis the host has not set.</summary>
		public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out float value) ? value : 0.0f;

		/// <summary>The host's side: holds an axis at a value.</summary>
		public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
	}

	public static class Time
	{
		/// <summary>The fixed step inside FixedUpdate, the frame's length elsewhere.</summary>
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Screen
	{
		public static bool lockCursor;
	}

	public static class Debug
	{
		public static void Log(object message) { System.Console.WriteLine(message); }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Transform transform;
	}

	public static class Physics
	{
		/// <summary>The nearest active box on the mask's layers; a ray that starts inside a box does
		/// not hit that box.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = float.PositiveInfinity };
			direction = direction.normalized;
			foreach(BoxCollider box in Engine.Live<BoxCollider>()) {
				if((layerMask & (1 << box.gameObject.layer)) == 0) {
					continue;
				}
				// The ray is in the box from where it has entered all three slabs to where it leaves
				// the first.
				Vector3 min = box.min, max = box.max;
				float enter = float.NegativeInfinity, leave = float.PositiveInfinity;
				int axis = 0;
				for(int i = 0; i < 3; i++) {
					if(direction[i] == 0.0f) {
						if(origin[i] <= min[i] || origin[i] >= max[i]) {
							enter = float.PositiveInfinity;
						}
						continue;
					}
					float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
					if(System.Math.Min(t1, t2) > enter) {
						enter = System.Math.Min(t1, t2);
						axis = i;
					}
					leave = System.Math.Min(leave, System.Math.Max(t1, t2));
				}
				if(enter < 0.0f || enter > leave || enter > maxDistance || enter >= hitInfo.distance) {
					continue;
				}
				Vector3 normal = Vector3.zero;
				normal[axis] = -Mathf.Sign(direction[axis]);
				hitInfo = new RaycastHit { point = origin + direction * enter, normal = normal, distance = enter, transform = box.transform };
			}
			return hitInfo.transform;
		}
	}

	/// <summary>The engine's part that the host plays: the scene's objects and the frame loop.</summary>
	public static class Engine
	{
		public const float fixedDeltaTime = 0.02f;
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		static double s_time;
		static double s_fixedTime;

		public static IReadOnlyList<GameObject> objects => s_objects;

		/// <summary>Empties the scene and sets time and input back to the start.</summary>
		public static void Reset()
		{
			s_objects.Clear();
			Input.s_axes.Clear();
			s_time = s_fixedTime = 0.0;
			Time.time = 0.0f;
			Screen.lockCursor = false;
		}

		internal static List<T> Live<T>() where T : Component
		{
			return s_objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).Where(c => !c.destroyed).ToList();
		}

		/// <summary>Runs one frame as Unity orders it: Start on behaviours new to the scene, then
		/// FixedUpdate and a physics step for every fixed step of game time that has passed, then
		/// Update, then LateUpdate; destroyed objects leave the scene at the end.</summary>
		public static void RunFrame(float seconds)
		{
			foreach(MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => !b.started)) {
				behaviour.started = true;
				Send(behaviour, "Start");
			}
			s_time += seconds;
			while(s_fixedTime + fixedDeltaTime <= s_time + 1e-6) {
				s_fixedTime += fixedDeltaTime;
				Time.time = (float)s_fixedTime;
				Time.deltaTime = fixedDeltaTime;
				foreach(MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => b.started)) {
					Send(behaviour, "FixedUpdate");
				}
				StepPhysics();
			}
			Time.time = (float)s_time;
			Time.deltaTime = seconds;
			List<MonoBehaviour> running = Live<MonoBehaviour>().Where(b => b.started).ToList();
			foreach(MonoBehaviour behaviour in running) {
				Send(behaviour, "Update");
			}
			foreach(MonoBehaviour behaviour in running) {
				Send(behaviour, "LateUpdate");
			}

			s_objects.RemoveAll(o => o.destroyed);
			foreach(GameObject o in s_objects) {
				o.components.RemoveAll(c => c.destroyed);
				o.transform.children.RemoveAll(t => t.destroyed);
			}
		}

		/// <summary>Calls a message method by name, private or not, as Unity finds them.</summary>
		static void Send(MonoBehaviour behaviour, string message)
		{
			if(behaviour.destroyed) {
				return;
			}
			MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		/// <summary>Gravity and motion for each body that is not kinematic; a body is a point, pushed out
		/// of another object's box through the nearest face, its speed into that face cleared.</summary>
		static void StepPhysics()
		{
			List<BoxCollider> boxes = Live<BoxCollider>();
			foreach(Rigidbody body in Live<Rigidbody>()) {
				if(body.isKinematic) {
					continue;
				}
				Vector3 velocity = body.velocity + new Vector3(0.0f, -9.81f, 0.0f) * fixedDeltaTime;
				Vector3 point = body.transform.position + velocity * fixedDeltaTime;
				foreach(BoxCollider box in boxes) {
					if(box.gameObject == body.gameObject) {
						continue;
					}
					Vector3 min = box.min, max = box.max;
					int axis = -1;
					bool upper = false;
					float depth = float.PositiveInfinity;
					for(int i = 0; i < 3; i++) {
						if(point[i] <= min[i] || point[i] >= max[i]) {
							axis = -1;
							break;
						}
						if(point[i] - min[i] < depth) {
							depth = point[i] - min[i];
							axis = i;
							upper = false;
						}
						if(max[i] - point[i] < depth) {
							depth = max[i] - point[i];
							axis = i;
							upper = true;
						}
					}
					if(axis < 0) {
						continue;
					}
					point[axis] = upper ? max[axis] : min[axis];
					if(upper ? velocity[axis] < 0.0f : velocity[axis] > 0.0f) {
						velocity[axis] = 0.0f;
					}
				}
				body.velocity = velocity;
				body.transform.position = point;
			}
		}
	}
}
