/*
 * Drives a first-person bolt-action rifle that is a child of the player object. Update reads input
 * and a blocking raycast to advance two state machines: the hold pose and the use state. It also
 * fires shots and lets mouse movement drag the bolt back and forth. LateUpdate then blends the
 * weapon from its last pose toward the target pose of the current hold state. The two methods
 * share m_offset_lerp: LateUpdate resets it to 0 when the pose changes, and Update waits for it to
 * pass thresholds before allowing scope, shots or the bolt cycle. Zoom, turn speed and view kicks
 * go through PlayerSniper_Movement on the parent, and sounds play from temporary child objects
 * that remove themselves.
 */
using UnityEngine;

/// <summary>
/// PLAYERSNIPER - RIFLE
/// Player sniper rifle.
/// </summary>
public class PlayerSniper_Rifle : MonoBehaviour
{
	// State
	public enum HoldState
	{
		/// <summary>
		/// Each value picks a target pose in LateUpdate. FIRE is entered after a shot and hands
		/// over to BOLT once that pose has settled.
		/// </summary>
		AIM = 0,
		RELAX = 1,
		BUSY = 2,
		SCOPE = 3,
		SCOPE_FIRE = 4,
		FIRE = 5,
		BOLT = 6
	};
	
	public enum UseState
	{
		/// <summary>
		/// NORMAL allows aiming and firing. In BOLT the bolt must be dragged back to its rear
		/// limit, and in BOLT_CLOSE forward to its front limit, before NORMAL returns.
		/// </summary>
		NORMAL = 0,
		BOLT = 1,
		BOLT_CLOSE = 2,
		RELOAD = 3
	};
	
	// Components
	Transform m_player;
	Transform m_camera;
	Transform m_bolt;
	Transform m_bullet;
	/// <summary>
	/// Parent the bullet is reattached to after its spin, using the local pose captured in Start.
	/// </summary>
	Transform m_bulletRef;
	Vector3 m_bulletRefPosition;
	Quaternion m_bulletRefRotation;
	
	Transform m_scope;
	Transform m_model;
	
	// States
	HoldState m_holdstate;
	/// <summary>
	/// LateUpdate compares this with m_holdstate to detect a pose change and restart the blend.
	/// </summary>
	HoldState m_holdstate_previous;
	UseState m_usestate;
	
	// Offsets
	Quaternion m_offset_rotation;
	Vector3 m_offset_position;
	/// <summary>
	/// Pose at the moment the hold state changed. Blending from here means a change mid-blend does
	/// not snap.
	/// </summary>
	Quaternion m_offset_rotation_hold;
	Vector3 m_offset_position_hold;
	/// <summary>
	/// Blend progress from 0 to 1, advanced at 2 per second, so a full pose change takes half a
	/// second.
	/// </summary>
	float m_offset_lerp;
	
	// Busy state
	bool m_busy;
	/// <summary>
	/// Reset by SetHoldState(BUSY), but it only advances while m_busy is false, so it times the
	/// return from BUSY to RELAX.
	/// </summary>
	float m_busyTimer;
	/// <summary>
	/// True when geometry on physics layer 8 lies within 2.5 units of the camera toward the weapon.
	/// It forces RELAX, or BUSY during the bolt cycle.
	/// </summary>
	bool m_blocked;
	
	// Bullet spin
	bool m_spinBullet;
	float m_spinBulletTime;
	/// <summary>
	/// Degrees per second of bullet spin, re-rolled between -180 and 180 while no bullet is
	/// spinning.
	/// </summary>
	float m_spinBulletAmount;
	
	// Sounds
	public AudioClip m_sndGunFire;
	public AudioClip m_sndBoltOpen;
	public AudioClip m_sndBoltClose;
	
	// Effects
	public GameObject m_fxBloodEffect;
	
	/// <summary>
	/// Set the hold state of the weapon outside of the class
	/// </summary>
	public void SetHoldState(HoldState n_holdType)
	{
		// BUSY also restarts the busy timer. RELAX only clears m_busy and leaves the pose, so
		// Update drops BUSY later. Other values are ignored.
		if (n_holdType == HoldState.BUSY)
		{
			m_holdstate = n_holdType;
			m_busy = true;
			m_busyTimer = 0;
		}
		else if (n_holdType == HoldState.RELAX)
		{
			m_busy = false;
		}
	}
	
	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start ()
	{
		// Expects the rifle to be a direct child of the player, and a child named Camera under the
		// player.
		m_player = transform.parent;
		m_camera = m_player.Find("Camera");
		
		m_bolt = transform.Find("model").Find("bolt");
		m_bullet = transform.Find("model").Find("bullet");
		m_bulletRef = transform.Find("model");
		// Rest pose of the bullet, restored every frame it is not spinning.
		m_bulletRefPosition = m_bullet.localPosition;
		m_bulletRefRotation = m_bullet.localRotation;
		
		m_scope = transform.Find("scope");
		// The scope view stays hidden until the scoped pose has fully blended in.
		m_scope.gameObject.SetActive(false);
		
		m_model = transform.Find("model");
		
		m_holdstate = HoldState.RELAX;
		m_holdstate_previous = HoldState.RELAX;
		m_busy = false;
		
		m_usestate = UseState.NORMAL;
		
		m_spinBullet = false;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		// Update 'blocked' state
		m_blocked = false;
		RaycastHit hit;
		if(Physics.Raycast(m_camera.position, (transform.position - m_camera.position).normalized, out hit, 2.5f, 256))
		{
			m_blocked = true;
		}
		
		// Do scope logic
		if (m_holdstate == HoldState.SCOPE || m_holdstate == HoldState.SCOPE_FIRE)
		{
			// The scope overlay replaces the model only once the blend passes 0.99. At that point
			// turn speed drops to 0.04 and the zoom offset becomes -70.
			if (m_offset_lerp > 0.99f)
			{
				m_player.GetComponent<PlayerSniper_Movement>().SetZoomOffset(-70);
				m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(0.04f);
				m_player.GetComponent<PlayerSniper_Movement>().SetTurnPersist(true);
				m_scope.gameObject.SetActive(true);
				m_model.gameObject.SetActive(false);
			}
			else
			{
				m_player.GetComponent<PlayerSniper_Movement>().SetZoomOffset(0);
				m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(1);
				m_player.GetComponent<PlayerSniper_Movement>().SetTurnPersist(false);
				m_scope.gameObject.SetActive(false);
				m_model.gameObject.SetActive(true);
			}
		}
		else
		{
			m_player.GetComponent<PlayerSniper_Movement>().SetZoomOffset(0);
			m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(1);
			m_player.GetComponent<PlayerSniper_Movement>().SetTurnPersist(false);
			m_scope.gameObject.SetActive(false);
			m_model.gameObject.SetActive(true);
		}
		
		// Do bolt animation
		if (m_usestate == UseState.NORMAL)
		{
			// While busy, all aiming and firing input is ignored.
			if (!m_busy)
			{
				// The timer runs at 0.5 to 1.5 times real time, so BUSY ends roughly 0.5 to 1.5 s
				// after m_busy is cleared.
				m_busyTimer += Time.deltaTime * (Random.value + 0.5f);
				if (m_busyTimer > 0.75f)
				{
					if (m_holdstate == HoldState.BUSY)
					{
						m_holdstate = HoldState.RELAX;
					}
				}
				
				if (Input.GetAxis("Aim") > 0.5f || Input.GetAxis("Fire") > 0.5f)
				{
					if (m_holdstate != HoldState.AIM && m_holdstate != HoldState.SCOPE && m_holdstate != HoldState.FIRE && m_holdstate != HoldState.SCOPE_FIRE)
					{
						m_holdstate = HoldState.AIM;
					}
				}
				
				if (Input.GetAxis("Aim") > 0.5f)
				{
					// Scope is entered only from AIM once the blend is past halfway. Holding Aim
					// keeps SCOPE.
					if ((m_holdstate == HoldState.AIM && m_offset_lerp > 0.5f) || m_holdstate == HoldState.SCOPE)
					{
						m_holdstate = HoldState.SCOPE;
					}
				}
				else
				{
					if (m_holdstate == HoldState.SCOPE)
					{
						m_holdstate = HoldState.AIM;
					}
				}
				
				// After a shot, the recoil pose plays out. The bolt cycle starts once it has
				// settled, which also returns the bullet to rest.
				if (m_holdstate == HoldState.FIRE || m_holdstate == HoldState.SCOPE_FIRE)
				{
					if (m_offset_lerp >= 0.99f)
					{
						m_spinBullet = false;
						m_holdstate = HoldState.BOLT;
						m_usestate = UseState.BOLT;
					}
				}
				
				if (m_blocked && m_holdstate != HoldState.BUSY && m_holdstate != HoldState.RELAX)
				{
					m_holdstate = HoldState.RELAX;
				}
				
				// Shots need AIM at least half blended, or SCOPE. Setting FIRE afterwards blocks
				// further shots until the bolt has been cycled.
				if ((m_holdstate == HoldState.AIM && m_offset_lerp > 0.5f) || m_holdstate == HoldState.SCOPE)
				{
					if (Input.GetAxis("Fire") > 0.5f)
					{
						// Instantiate new point source for sound
						GameObject obj = new GameObject();
						// Placed 1.2 units behind the weapon along its forward axis, and parented
						// so it follows the rifle.
						obj.transform.position = transform.position - transform.rotation * Vector3.forward * 1.2f;
						obj.transform.parent = transform;
						AudioSource source = obj.AddComponent<AudioSource>();
						source.clip = m_sndGunFire;
						source.minDistance = 8;
						source.maxDistance = 200;
						source.rolloffMode = AudioRolloffMode.Logarithmic;
						source.dopplerLevel = 0;
						source.spread = 120;
						source.volume = 2;
						source.Play();
					
						// Attach sound kill script
						obj.AddComponent<KillOnSoundEnd>();
					
						// Do raytracing for blood effect
						if(Physics.Raycast(m_camera.position, m_camera.rotation*Vector3.forward, out hit, 1000, 1024))
						{
							// Instantiate blood effect
							Instantiate(m_fxBloodEffect, hit.point, Quaternion.FromToRotation(Vector3.forward, hit.normal));
						
							// Check person
							if (hit.transform)
							{
								// Removes the parent of the struck collider, so hit colliders on
								// layer 10 must sit one level below the object to be destroyed.
								Destroy(hit.transform.parent.gameObject);
							}
						}
						
						// Camera effect
						m_player.GetComponent<PlayerSniper_Movement>().PunchView(new Vector3(-10, 0, Random.Range(-3f, 3f)));
						// x ends between -6 and -4 and z is zero, so each kick varies only
						// slightly around a fixed direction.
						Vector3 sampleView = Random.onUnitSphere;
						sampleView.x -= 5;
						sampleView.z = 0;
						m_player.GetComponent<PlayerSniper_Movement>().KickView(sampleView);
						
						m_holdstate = HoldState.FIRE;
					}
				}
			}
		}
		else if (m_usestate == UseState.BOLT || m_usestate == UseState.BOLT_CLOSE)
		{
			// Use state is kept, so the bolt cycle resumes where it was once busy or blocked ends.
			if (m_busy || m_blocked)
			{
				m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(1);
				m_holdstate = HoldState.BUSY;
			}
			else
			{
				if (m_holdstate == HoldState.SCOPE_FIRE)
				{
					Debug.Log("Woop.");
					if (Input.GetAxis("Aim") < 0.5f)
					{
						m_holdstate = HoldState.BOLT;
					}
				}
				else
				{
					// Slows camera turning so the mouse mainly drives the bolt rather than the
					// view.
					m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(0.2f);
					
					m_holdstate = HoldState.BOLT;
					
					// Get delta on-screen
					Vector3 delta = Vector3.zero;
					// Mouse axes are used raw, while joystick axes are scaled by deltaTime*100.
					// Both are then multiplied by 5. Horizontal turning feeds delta.y, which moves
					// the bolt.
					delta.x -= (Input.GetAxis("TurnY") + Input.GetAxis("TurnY_JS")*Time.deltaTime*100) * 5;
					delta.y += (Input.GetAxis("TurnX") + Input.GetAxis("TurnX_JS")*Time.deltaTime*100) * 5;
					
					// Translation rate control
					delta.x = Mathf.Min(Mathf.Abs(delta.x), 480*Time.deltaTime)*Mathf.Sign(delta.x);
					delta.y = Mathf.Min(Mathf.Abs(delta.y), 480*Time.deltaTime)*Mathf.Sign(delta.y);
					
					// Set location of bolt
					Vector3 bolt_position = m_bolt.localPosition;
					bolt_position.z += delta.y * 0.002f;
					
					if (m_usestate == UseState.BOLT)
					{
						// Reaching the rear limit ejects the bullet (the spin starts) and switches
						// to pushing the bolt forward.
						if (bolt_position.z > 0.631f)
						{
							m_usestate = UseState.BOLT_CLOSE;
							m_spinBullet = true;
							
							// Instantiate new point source for sound
							GameObject obj = new GameObject();
							obj.transform.position = transform.position + transform.rotation * Vector3.forward * 0.1f;
							obj.transform.parent = transform;
							AudioSource source = obj.AddComponent<AudioSource>();
							source.clip = m_sndBoltOpen;
							source.minDistance = 8;
							source.maxDistance = 200;
							source.rolloffMode = AudioRolloffMode.Logarithmic;
							source.dopplerLevel = 0;
							source.spread = 120;
							source.Play();
					
							// Attach sound kill script
							obj.AddComponent<KillOnSoundEnd>();
						}
					}
					else if (m_usestate == UseState.BOLT_CLOSE)
					{
						// Reaching the front limit ends the cycle, returning to SCOPE if Aim is
						// held and to AIM otherwise.
						if (bolt_position.z < 0.249f)
						{	
							if (Input.GetAxis("Aim") > 0.5f)
							{
								m_holdstate = HoldState.SCOPE;
							}
							else
							{
								m_holdstate = HoldState.AIM;
							}
							m_usestate = UseState.NORMAL;
							m_player.GetComponent<PlayerSniper_Movement>().SetTurnSpeed(1);
							
							// Instantiate new point source for sound
							GameObject obj = new GameObject();
							obj.transform.position = transform.position + transform.rotation * Vector3.forward * 0.1f;
							obj.transform.parent = transform;
							AudioSource source = obj.AddComponent<AudioSource>();
							source.clip = m_sndBoltClose;
							source.minDistance = 8;
							source.maxDistance = 200;
							source.rolloffMode = AudioRolloffMode.Logarithmic;
							source.dopplerLevel = 0;
							source.spread = 120;
							source.Play();
					
							// Attach sound kill script
							obj.AddComponent<KillOnSoundEnd>();
						}
					}
					
					// Set bolt positions
					bolt_position.z = Mathf.Max(0.249f, Mathf.Min(0.631f, bolt_position.z));
					m_bolt.localPosition = bolt_position;
				}
			}
		}
		
		// Do bullet spin
		if (m_spinBullet)
		{
			// Unparented, so localPosition is now a world position and the bullet no longer
			// follows the rifle.
			m_bullet.parent = null;
			m_spinBulletTime += Time.deltaTime;
			Vector3 bullet_position = m_bullet.localPosition;
			bullet_position += m_bullet.rotation*Vector3.right*Time.deltaTime*1.7f;
			// Added per frame without deltaTime. At t=0.1 it lifts the bullet by 0.0276, and past
			// about t=0.223 s it turns into a fall.
			bullet_position.y += (0.5f*m_spinBulletTime-2.24f*m_spinBulletTime*m_spinBulletTime);
			m_bullet.localPosition = bullet_position;
			// Spins about the bullet's local x axis at m_spinBulletAmount degrees per second.
			m_bullet.localRotation *= Quaternion.Euler(m_spinBulletAmount*Time.deltaTime,0,0);
		}
		else
		{
			// Runs every frame while no bullet is spinning, keeping it attached at rest and
			// re-rolling the next spin.
			m_spinBulletTime = 0.0f;
			m_bullet.parent = m_bulletRef;
			m_bullet.localPosition = m_bulletRefPosition;
			m_bullet.localRotation = m_bulletRefRotation;
			m_spinBulletAmount = Random.Range(-180f, 180f);
		}
	}
	
	/// <summary>
	/// Done in this function for frame consistency
	///
	/// Used to set rotation and position in the LateUpdate function, which both
	/// gets updated after the view updates go through (i.e. the mouse movement)
	/// </summary>
	void LateUpdate ()
	{
		Quaternion target_rotation = Quaternion.identity;
		Vector3 target_position = Vector3.zero;
		
		// The current blended pose becomes the start of the new blend.
		if (m_holdstate_previous != m_holdstate)
		{
			m_offset_rotation_hold = m_offset_rotation;
			m_offset_position_hold = m_offset_position;
			m_offset_lerp = 0;
			m_holdstate_previous = m_holdstate;
		}
		
		m_offset_lerp = Mathf.Min(m_offset_lerp + Time.deltaTime*2, 1);
		
		if (m_holdstate == HoldState.AIM)
		{
			target_rotation = Quaternion.Euler(0,180,0);
			target_position = new Vector3(-0.7f, -0.5f, -1.7f);
		}
		else if (m_holdstate == HoldState.SCOPE || m_holdstate == HoldState.SCOPE_FIRE)
		{
			if (m_holdstate == HoldState.SCOPE_FIRE)
			{
				// The scope-fire pose is held fully blended without easing.
				m_offset_lerp = 1.0f;
			}
			
			target_rotation = Quaternion.Euler(0,180,0);
			target_position = new Vector3(0, 0f, -1.3f);
		}
		else if (m_holdstate == HoldState.BOLT)
		{
			target_rotation = Quaternion.Euler(20,110,0);
			target_position = new Vector3(-0.7f, 0.1f, -0.7f);
		}
		else if (m_holdstate == HoldState.RELAX)
		{
			target_rotation = Quaternion.Euler(0,120,0);
			target_position = new Vector3(-0.7f, -0.5f, -0.7f);
		}
		else if (m_holdstate == HoldState.BUSY)
		{
			target_rotation = Quaternion.Euler(80,180,-10);
			target_position = new Vector3(-1.0f, -0.7f, 1.0f);
		}
		else if (m_holdstate == HoldState.FIRE)
		{
			// The recoil pose starts at least 0.2 blended and advances twice per frame. From 0.2
			// at 4 per second, it settles in 0.2 s.
			m_offset_lerp = Mathf.Max(m_offset_lerp, 0.2f);
			m_offset_lerp = Mathf.Min(m_offset_lerp + Time.deltaTime*2, 1);
			target_rotation = Quaternion.Euler(15,180,0);
			target_position = new Vector3(-0.5f, -0.2f, 0.0f);
		}
		
		// SmoothStep eases the blend in and out, and drives both rotation and position.
		float val = Mathf.SmoothStep(0, 1, m_offset_lerp);
		m_offset_rotation = Quaternion.Slerp(m_offset_rotation_hold, target_rotation, val);
		m_offset_position = Vector3.Lerp(m_offset_position_hold, target_position, val);
		
		transform.rotation = m_camera.rotation * m_offset_rotation;
		
		Vector3 new_position;
		// Bob of amplitude 0.02 with a period of about 6.28 s. It is added both to the height and
		// to the rotated offset.
		float weaponBob = Mathf.Sin(Time.time)*0.02f;
		new_position = m_player.position;
		new_position.y = m_camera.position.y + weaponBob;
		new_position += transform.rotation * (m_offset_position + new Vector3(0, weaponBob, 0));
		transform.position = new_position;
		
		if (m_holdstate == HoldState.SCOPE || m_holdstate == HoldState.SCOPE_FIRE)
		{
			// In scope states, the weapon is pulled toward a point 1.1 units in front of the
			// camera, by the same eased amount.
			transform.position = Vector3.Lerp(transform.position, m_camera.position - m_camera.rotation*new Vector3(0, 0f, -1.1f), val);
		}
	}
}
