// Stand-in for part of the Unity engine: the scene's objects and the components the scripts use.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		/// <summary>False for null and for a destroyed object.</summary>
		public static implicit operator bool(Object obj) => !(obj is null) && !obj.destroyed;

		/// <summary>The object gets no more calls; it leaves the scene at the end of the frame, a
		/// GameObject with its children and components.</summary>
		public static void Destroy(Object obj)
		{
			if(obj is GameObject gameObject) {
				foreach(Transform child in gameObject.transform.children) {
					Destroy(child.gameObject);
				}
				foreach(Component component in gameObject.components) {
					component.destroyed = true;
				}
			}
			obj.destroyed = true;
		}

		/// <summary>Copies a GameObject's name, layer and active state, without components or
		/// children (the scripts instantiate only an empty effect), to the given pose.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = (GameObject)original;
			GameObject copy = new GameObject(source.name + "(Clone)") { layer = source.layer };
			copy.SetActive(source.activeSelf);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public int layer;
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.s_objects.Add(this);
		}

		public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Camera camera => GetComponent<Camera>();
		public Light light => GetComponent<Light>();
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
	}

	/// <summary>The world pose combines the parent's with the local one.</summary>
	public class Transform : Component
	{
		Transform m_parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;

		public Vector3 position
		{
			get { return m_parent is null ? localPosition : m_parent.position + m_parent.rotation * localPosition; }
			set { localPosition = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position); }
		}

		public Quaternion rotation
		{
			get { return m_parent is null ? localRotation : m_parent.rotation * localRotation; }
			set { localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		/// <summary>Setting the parent keeps the world pose.</summary>
		public Transform parent
		{
			get { return m_parent; }
			set {
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				m_parent?.children.Remove(this);
				m_parent = value;
				value?.children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		/// <summary>Looks among the direct children only.</summary>
		public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
	}

	public class Camera : Component
	{
		public float fieldOfView = 60.0f;
	}

	public class Light : Component
	{
		public float intensity = 1.0f;
	}

	/// <summary>An axis-aligned box around its object's position.</summary>
	public class BoxCollider : Component
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1.0f, 1.0f, 1.0f);

		internal Vector3 min => transform.position + center - size * 0.5f;
		internal Vector3 max => min + size;
	}

	public enum AudioRolloffMode { Logarithmic }

	/// <summary>Silent: only its length counts.</summary>
	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	/// <summary>Plays nothing aloud: it is playing from Play until its clip's length of game time has
	/// passed.</summary>
	public class AudioSource : Component
	{
		public AudioClip clip;
		public float minDistance, maxDistance, dopplerLevel, spread, volume = 1.0f;
		public AudioRolloffMode rolloffMode;
		float m_playTime = float.NegativeInfinity;

		public void Play() { m_playTime = Time.time; }

		public bool isPlaying => clip && Time.time < m_playTime + clip.length;
	}
}
