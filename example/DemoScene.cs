using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The scene that the scripts look up, with blank placeholder art, played frame by frame on the
/// engine's stand-in. The example host and the tests build the same one.
/// </summary>
public class DemoScene
{
	public static readonly string[] Axes = { "TurnX", "TurnY", "TurnX_JS", "TurnY_JS", "MoveX", "MoveY", "Vertical", "Speed", "Aim", "Fire" };

	public readonly GameObject sniper;
	public readonly GameObject simple;
	public readonly GameObject lookout;
	public readonly PlayerSniper_Rifle rifle;
	public readonly Transform bullet;

	public DemoScene()
	{
		Engine.Reset();

		// The level, layer 8: the ground with its top at y = 0, and off the firing line a wall to
		// grab (top 8), a wall under a low ceiling, and a step (top 2); each reaches below the ground.
		Box("Ground", 8, null, new Vector3(0.0f, -5.0f, 0.0f), new Vector3(400.0f, 10.0f, 400.0f));
		Box("LedgeWall", 8, null, new Vector3(8.0f, 3.5f, 8.0f), new Vector3(4.0f, 9.0f, 4.0f));
		Box("CeilingWall", 8, null, new Vector3(-8.0f, 3.5f, 8.0f), new Vector3(4.0f, 9.0f, 4.0f));
		Box("LowCeiling", 8, null, new Vector3(-8.0f, 9.5f, 8.0f), new Vector3(4.0f, 1.0f, 4.0f));
		Box("Step", 8, null, new Vector3(16.0f, 0.5f, 8.0f), new Vector3(4.0f, 3.0f, 4.0f));

		sniper = Make("PlayerSniper", null, Vector3.zero);
		sniper.AddComponent<Rigidbody>();
		sniper.AddComponent<PlayerSniper_Movement>();
		Make("Camera", sniper, new Vector3(0.0f, 4.4f, 0.0f)).AddComponent<Camera>();
		GameObject rifleObject = Make("Rifle", sniper, new Vector3(0.0f, 4.0f, 1.0f));
		rifle = rifleObject.AddComponent<PlayerSniper_Rifle>();
		rifle.m_sndGunFire = AudioClip.Create("GunFire", 44100, 1, 44100, false);
		rifle.m_sndBoltOpen = AudioClip.Create("BoltOpen", 44100, 1, 44100, false);
		rifle.m_sndBoltClose = AudioClip.Create("BoltClose", 44100, 1, 44100, false);
		rifle.m_fxBloodEffect = new GameObject("BloodEffect");
		rifle.m_fxBloodEffect.SetActive(false);
		GameObject model = Make("model", rifleObject, Vector3.zero);
		Make("bolt", model, new Vector3(0.0f, 0.1f, 0.249f));
		bullet = Make("bullet", model, new Vector3(0.0f, 0.05f, 0.3f)).transform;
		Make("scope", rifleObject, Vector3.zero);

		// The enemy stands 40 ahead; what the rifle can hit (layer 10) is at eye height.
		GameObject enemy = Make("SniperEnemy", null, new Vector3(0.0f, 0.0f, 40.0f));
		enemy.AddComponent<SniperEnemy>();
		Make("ScopeLight", enemy, new Vector3(0.0f, 4.6f, -0.5f)).AddComponent<Light>();
		Box("Body", 10, enemy, new Vector3(0.0f, 4.4f, 0.0f), new Vector3(2.0f, 4.0f, 2.0f));

		simple = Make("PlayerSimple", null, new Vector3(-40.0f, 0.0f, -40.0f));
		simple.AddComponent<Rigidbody>();
		simple.AddComponent<PlayerSimple_Movement>();
		simple.AddComponent<PlayerSimple_Camera>();
		Make("Camera", simple, Vector3.zero).AddComponent<Camera>();

		lookout = Make("Lookout", null, new Vector3(40.0f, 0.0f, -40.0f));
		lookout.AddComponent<PlayerSniper_Camera>();
		Make("Camera", lookout, Vector3.zero).AddComponent<Camera>();
	}

	static GameObject Make(string name, GameObject parent, Vector3 localPosition)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent ? parent.transform : null;
		obj.transform.localPosition = localPosition;
		return obj;
	}

	static void Box(string name, int layer, GameObject parent, Vector3 localPosition, Vector3 size)
	{
		GameObject obj = Make(name, parent, localPosition);
		obj.layer = layer;
		obj.AddComponent<BoxCollider>().size = size;
	}

	public Transform Part(GameObject root, params string[] path) => path.Aggregate(root.transform, (t, name) => t.Find(name));

	/// <summary>
	/// Plays one command, "N Axis=value ...": N frames of 1/60 s with the named axes held and the
	/// others at 0.
	/// </summary>
	public void Play(string command)
	{
		string[] words = command.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
		int frames = int.Parse(words[0], CultureInfo.InvariantCulture);
		foreach(string axis in Axes) {
			Input.SetAxis(axis, 0.0f);
		}
		foreach(string word in words.Skip(1)) {
			string[] pair = word.Split('=');
			if(pair.Length != 2 || !Axes.Contains(pair[0])) {
				throw new System.FormatException("not an axis setting: " + word);
			}
			Input.SetAxis(pair[0], float.Parse(pair[1], CultureInfo.InvariantCulture));
		}
		for(int i = 0; i < frames; i++) {
			Engine.RunFrame(1.0f / 60.0f);
		}
	}

	/// <summary>The rifle's position in the sniper camera's space.</summary>
	public Vector3 RifleInCamera()
	{
		Transform camera = Part(sniper, "Camera");
		return Quaternion.Inverse(camera.rotation) * (rifle.transform.position - camera.position);
	}

	/// <summary>The clips of the sound objects in the scene.</summary>
	public static string[] Sounds() => Engine.objects.Select(o => o.GetComponent<AudioSource>()).Where(s => s).Select(s => s.clip.name).ToArray();

	/// <summary>What the scripts have done, read from the scene.</summary>
	public string Report()
	{
		Transform camera = Part(sniper, "Camera"), model = Part(sniper, "Rifle", "model");
		Transform simpleCamera = Part(simple, "Camera");
		string enemies = string.Join(", ", Engine.objects.Where(o => o.GetComponent<SniperEnemy>()).Select(o => o.name + " glint " + F(o.transform.Find("ScopeLight").light.intensity)));
		int blood = Engine.objects.Count(o => o.name == rifle.m_fxBloodEffect.name + "(Clone)");
		return string.Join(System.Environment.NewLine,
			$"time {F(Time.time)}",
			$"sniper feet {sniper.transform.position} velocity {sniper.GetComponent<Rigidbody>().velocity} kinematic {sniper.GetComponent<Rigidbody>().isKinematic}",
			$"  camera {camera.position} facing {camera.rotation * Vector3.forward} fov {F(camera.GetComponent<Camera>().fieldOfView)}",
			$"  rifle in camera space {RifleInCamera()} scope {Part(sniper, "Rifle", "scope").gameObject.activeSelf} model {model.gameObject.activeSelf} bolt z {Part(sniper, "Rifle", "model", "bolt").localPosition.z:F3} cartridge {(bullet.parent == model ? "held" : "ejected")}",
			$"simple feet {simple.transform.position} velocity {simple.GetComponent<Rigidbody>().velocity} camera {simpleCamera.position} facing {simpleCamera.rotation * Vector3.forward}",
			$"lookout facing {Part(lookout, "Camera").rotation * Vector3.forward}",
			$"enemies [{enemies}] sounds [{string.Join(", ", Sounds())}] blood effects {blood} cursor locked {Screen.lockCursor}");
	}

	static string F(float value) => value.ToString("F2", CultureInfo.InvariantCulture);
}
