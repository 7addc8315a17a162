/*
 * Drives a first-person character with a Camera child and a Rifle child. Update buffers turn,
 * move, vertical and speed input and tests ground contact. It then calls SubUpdate, which smooths
 * head height, view punch, field of view and head bob and places the camera. FixedUpdate runs the
 * current movement state (walk, fall, ledge hang, ledge climb). That state drains the buffered
 * turn input, sets rigidbody velocity and the rifle hold state, and names the next state. Other
 * components shape the view through PunchView, KickView and the setter methods.
 */
using UnityEngine;

public partial class PlayerSniper_Movement : MonoBehaviour
{
	protected Transform m_camera;
	protected Vector3 m_head_angle;
	protected Vector3 m_head_offset;
	protected Vector3 m_body_angle;
	protected Vector3 m_head_punch;
	/// <summary>
	/// m_head_punch is a target that decays to zero; the _actual value chases it and is what the
	/// camera shows.
	/// </summary>
	protected Vector3 m_head_punch_actual;
	protected float m_head_punch_angle;

	protected float m_head_fov;
	protected float m_head_fov_actual;
	protected float m_head_fov_offset;

	protected float m_head_bob;
	protected float m_head_bob_actual;
	protected float m_head_bob_counter;
	protected float m_head_bob_speed;

	public delegate void StateDelegate(out StateDelegate nextState);
	StateDelegate m_state;
	/// <summary>
	/// FixedUpdate sets this and Update clears it. When it is set, Update first copies input into
	/// the _Previous fields, so press edges compare against input from before the last physics
	/// step.
	/// </summary>
	bool m_nextUpdateReady;

	/// <summary>
	/// Holds turn not yet applied, in degrees: x is pitch and y is yaw. Update adds to it, and
	/// states drain it at up to 360 degrees per second.
	/// </summary>
	protected Vector3 m_turnInput;
	protected Vector3 m_moveInput;
	protected Vector3 m_moveInput_Previous;
	protected Vector3 m_buttonInput;
	protected Vector3 m_buttonInput_Previous;
	/// <summary>
	/// Only x is used; it holds the sprint toggle.
	/// </summary>
	protected Vector3 m_buttonInput_Toggle;

	protected float m_currentHeight;

	protected bool m_grounded;
	protected float m_groundDistance;
	protected Vector3 m_groundNormal;
	protected float m_groundHitSpeed;

	protected Vector3 m_ledgePosition;
	protected Vector3 m_ledgeNormal;
	protected bool m_ledgeClimbable;
	protected float m_ledgeClimbtime;

	protected bool m_plCrouching;
	protected bool m_plSprinting;

	protected float m_turnSpeed;

	protected bool m_turnPersist;
	protected Vector3 m_turnPersistence;

	PlayerSniper_Rifle m_rifle;

	// Use this for initialization
	void Start()
	{
		m_camera = transform.Find("Camera");
		m_rifle = transform.Find("Rifle").GetComponent<PlayerSniper_Rifle>();

		m_state = new StateDelegate(Movestate_Walk);

		m_head_angle = new Vector3(0.0f, 0.0f, 0.0f);
		m_body_angle = new Vector3(0.0f, 0.0f, 0.0f);
		m_head_offset = new Vector3(0.0f, 4.4f, 0.0f);
		m_currentHeight = 4.4f;

		m_nextUpdateReady = false;

		m_turnSpeed = 1.0f;
		m_turnPersist = false;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Cursor position
		Screen.lockCursor = true;

		if(!m_turnPersist) {
			// Without persistence, leftover turn decays by up to 360 degrees per second for pitch
			// and 720 for yaw. The step is clamped to the magnitude, so it never crosses zero.
			m_turnInput.x -= Mathf.Min(Mathf.Abs(m_turnInput.x), Time.deltaTime * 360.0f) * Mathf.Sign(m_turnInput.x);
			m_turnInput.y -= Mathf.Min(Mathf.Abs(m_turnInput.y), Time.deltaTime * 720.0f) * Mathf.Sign(m_turnInput.y);
		}

		// Mouse axes add directly, while stick axes are scaled by deltaTime*100 so stick
		// deflection acts as a rate. Both are then scaled by 5 and m_turnSpeed; for example, TurnY
		// 0.2 with speed 1 subtracts 1 degree of pitch.
		m_turnInput.x -= (Input.GetAxis("TurnY") + Input.GetAxis("TurnY_JS") * Time.deltaTime * 100.0f) * 5.0f * m_turnSpeed;
		m_turnInput.y += (Input.GetAxis("TurnX") + Input.GetAxis("TurnX_JS") * Time.deltaTime * 100.0f) * 5.0f * m_turnSpeed;

		// Turn persistance
		if(m_turnPersist) {
			Vector3 oldInput = m_turnInput;
			// Persistence feeds the remembered turn back in at 4 times per second. The memory is
			// replaced when current input reaches 90% of its size; otherwise it shrinks by up to
			// 0.5 per second.
			m_turnInput += m_turnPersistence * Time.deltaTime * 4.0f;
			
			if(oldInput.magnitude > m_turnPersistence.magnitude * 0.9f) {
				m_turnPersistence = oldInput;
			} else {
				m_turnPersistence -= m_turnPersistence.normalized * Mathf.Min(m_turnPersistence.magnitude, Time.deltaTime * 0.5f);
			}
		} else {
			m_turnPersistence = Vector3.zero;
		}

		// Move user
		if(m_nextUpdateReady) {
			m_moveInput_Previous = m_moveInput;
			m_buttonInput_Previous = m_buttonInput;
		}
		m_moveInput = new Vector3(Input.GetAxis("MoveY"), 0.0f, -Input.GetAxis("MoveX"));
		// Horizontal input is capped at length 1 so diagonals are no faster. The Vertical axis
		// goes into y afterwards, outside that cap.
		if(m_moveInput.magnitude > 1.0f) {
			m_moveInput = m_moveInput.normalized;
		}

		m_moveInput.y = Input.GetAxis("Vertical");

		float speedInput = Input.GetAxis("Speed");
		// m_buttonInput.x still holds last frame's Speed value here. Holding the button therefore
		// flips the toggle only once.
		if(speedInput > 0.5f && m_buttonInput.x < 0.5f) {
			if(m_buttonInput_Toggle.x < 0.5f) {
				m_buttonInput_Toggle.x = 1.0f;
			} else {
				m_buttonInput_Toggle.x = 0.0f;
			}
		}
		m_buttonInput.x = speedInput;

		// Sprint cancels when move input is small, when the body is kinematic while hanging, or
		// when it is nearly stopped.
		if(m_moveInput.magnitude < 0.1f || rigidbody.isKinematic || rigidbody.velocity.magnitude < 1.0f) {
			m_buttonInput_Toggle.x = 0.0f;
		}

		m_nextUpdateReady = false;

		// Grounded test
		m_grounded = OnGround(out m_groundDistance, out m_groundNormal);

		SubUpdate();
	}

	void SubUpdate()
	{
		// Head position

		if(m_plCrouching) {
			m_currentHeight = 2.0f;
		} else {
			m_currentHeight = 4.4f;
		}
		// Head height eases toward 2 when crouching or 4.4 otherwise, at up to 10 units per
		// second; going from standing to crouched takes 0.24 s.
		float H_off = m_currentHeight - m_head_offset.y;
		H_off = Mathf.Min(Mathf.Abs(H_off), 10.0f * Time.deltaTime) * Mathf.Sign(H_off);
		m_head_offset.y += H_off;

		// Head punch
		m_head_punch_angle += 180.0f * Time.deltaTime;
		
		Vector3 H_punch = m_head_punch - m_head_punch_actual;
		// The shown punch closes the larger of half the gap or 25 per second. A gap of 10 closes
		// by 5 in one frame, while a gap of 0.5 at 60 fps closes by about 0.42.
		float H_punch_len = Mathf.Max(H_punch.magnitude / 2.0f, Mathf.Min(H_punch.magnitude, 25.0f * Time.deltaTime));
		if(H_punch_len > 0.0f) {
			m_head_punch_actual += H_punch.normalized * H_punch_len;
		}
		
		H_punch = m_head_punch;
		// The target itself drains to zero at 25 per second, so a punch rises and then falls back.
		H_punch_len = Mathf.Min(H_punch.magnitude, 25.0f * Time.deltaTime);
		if(H_punch_len > 0.0f) {
			m_head_punch -= H_punch.normalized * H_punch_len;
		}

		// Head FOV
		float H_fov = Mathf.Min(m_head_fov, m_head_fov_offset) - m_head_fov_actual;
		H_fov = Mathf.Max(Mathf.Abs(H_fov) / 5.0f, Mathf.Min(Mathf.Abs(H_fov), 30.0f * Time.deltaTime)) * Mathf.Sign(H_fov);
		m_head_fov_actual += H_fov;

		// Head bob
		float H_bob_comp = m_head_bob - m_head_bob_actual;
		H_bob_comp = Mathf.Min(Mathf.Abs(H_bob_comp), 10.0f * Time.deltaTime) * Mathf.Sign(H_bob_comp);
		m_head_bob_actual += H_bob_comp;

		// Phase advances at speed times 3.14 per second. Sideways sway runs at half the vertical
		// frequency, with amplitude 0.1 scaled by the smoothed bob.
		m_head_bob_counter += m_head_bob_speed * Time.deltaTime * 3.14f;
		Vector3 H_bob = new Vector3(Mathf.Sin(m_head_bob_counter * 0.5f) * 0.1f, Mathf.Cos(m_head_bob_counter) * 0.1f, 0.0f);
		H_bob *= m_head_bob_actual;
		
		transform.rotation = Quaternion.Euler(m_body_angle);
		// Half the punch is rotated about z by the angle spinning at 180 degrees per second, and
		// half is added as is. The sum is added to the head angles as Euler degrees, so the shake
		// wobbles.
		m_camera.rotation = (transform.rotation * Quaternion.Euler(m_head_angle + Quaternion.Euler(0.0f, 0.0f, m_head_punch_angle) * m_head_punch_actual * 0.5f + m_head_punch_actual * 0.5f));
		m_camera.position = transform.position + (transform.rotation * (m_head_offset + H_bob));
		// The base is 80 degrees; crouching settles at 75 while the zoom offset is 0 or more.
		m_camera.camera.fieldOfView = 80.0f + m_head_fov_actual;
	}

	void FixedUpdate()
	{
		// Function pointer
		StateDelegate tempD;

		m_state(out tempD);
		m_state = tempD;

		// Lets the next Update snapshot the input as "previous" now that a physics step has used
		// it.
		m_nextUpdateReady = true;
	}

	public void PunchView(Vector3 n_punchVal)
	{
		// The effect is smoothed and decayed in SubUpdate.
		m_head_punch += n_punchVal;
	}

	public void KickView(Vector3 n_kickVal)
	{
		// This goes straight into the head angles and persists; walking then moves any added yaw
		// into the body at 90 degrees per second.
		m_head_angle += n_kickVal;
	}

	public void SetTurnSpeed(float n_turnSpeed)
	{
		m_turnSpeed = n_turnSpeed;
	}

	public void SetZoomOffset(float n_fov_offset)
	{
		m_head_fov_offset = n_fov_offset;
	}

	public void SetTurnPersist(bool n_persist)
	{
		m_turnPersist = n_persist;
	}

	bool OnGround(out float o_groundDistance, out Vector3 o_groundNormal)
	{
		RaycastHit hitResult;
		// Casts down from 0.1 above the pivot, up to 10.1 units, against layer 8 only. Grounded
		// means the hit lies at most 0.02 below the pivot. With no hit, the distance is 10 and the
		// normal points up.
		if(Physics.Raycast(transform.position + new Vector3(0.0f, 0.1f, 0.0f), Vector3.down, out hitResult, 10.1f, 1 << 8)) {
			o_groundDistance = hitResult.distance;
			o_groundNormal = hitResult.normal;
			
			if(hitResult.distance > 0.1f + 0.02f) {
				return false;
			}
			
			return true;
		}
		o_groundDistance = 10.0f;
		o_groundNormal = Vector3.up;
		
		return false;
	}

	void Movestate_Walk(out StateDelegate nextState)
	{
		// Turn user
		float delta_x = Mathf.Min(Mathf.Abs(m_turnInput.y), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.y);
		m_body_angle.y += delta_x;
		m_turnInput.y -= delta_x;

		// Head yaw, for example from KickView, moves into body yaw at up to 90 degrees per second,
		// so the view direction is kept while the head recentres.
		delta_x = Mathf.Min(Mathf.Abs(m_head_angle.y), 90.0f * Time.deltaTime) * Mathf.Sign(m_head_angle.y);
		m_head_angle.y -= delta_x;
		m_body_angle.y += delta_x;

		delta_x = Mathf.Min(Mathf.Abs(m_turnInput.x), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.x);
		m_head_angle.x += delta_x;
		m_turnInput.x -= delta_x;
		// Pitch is clamped to between -100 and 100 degrees.
		m_head_angle.x = Mathf.Min(100.0f, Mathf.Max(-100.0f, m_head_angle.x));

		m_plCrouching = false;
		m_plSprinting = false;

		if(m_buttonInput_Toggle.x > 0.5f) {
			m_plSprinting = true;
		}

		// Vertical below -0.5 crouches and overrides sprint.
		if(m_moveInput.y < -0.5f) {
			m_plCrouching = true;
			m_plSprinting = false;
		}

		m_groundHitSpeed = 0.0f;

		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.RELAX);

		if(m_grounded) {
			Vector3 velocity = rigidbody.velocity;
			Vector3 velocity_xz = new Vector3(velocity.x, 0.0f, velocity.z);
			Vector3 moveDir = new Vector3(m_moveInput.x, 0.0f, m_moveInput.z);
			m_head_bob = moveDir.magnitude;
			m_head_bob_speed = 4.3f * moveDir.magnitude;

			float moveSpeed = 400.0f;
			m_head_fov = 0.0f;
			if(m_plCrouching) {
				moveSpeed = 200.0f;
				m_head_fov = -5.0f;
				m_head_bob_speed *= 0.5f;
			}
			if(m_plSprinting) {
				moveSpeed = 800.0f;
				m_head_fov = 10.0f;
				m_head_bob *= 2.0f;

				m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);
			}

			// Horizontal velocity is replaced each step and vertical velocity is kept. With a 0.02
			// s step and full input, this gives 8 units per second walking, 4 crouching and 16
			// sprinting.
			velocity_xz = (transform.rotation * moveDir) * Time.deltaTime * moveSpeed;
			velocity.x = velocity_xz.x;
			velocity.z = velocity_xz.z;
			

			// The jump fires only on the step where Vertical first rises past 0.5.
			if(m_moveInput.y > 0.5f && m_moveInput_Previous.y < 0.5f)
			{
				velocity.y = 10.0f;
			}

			rigidbody.velocity = velocity;

			nextState = new StateDelegate(Movestate_Walk);
			return;
		}
		
		// After leaving the ground, falling starts next step; this step leaves velocity untouched.
		nextState = new StateDelegate(Movestate_Fall);
	}

	void Movestate_Fall(out StateDelegate nextState)
	{
		// Partial turn user
		float delta_x = Mathf.Min(Mathf.Abs(m_turnInput.y), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.y);
		// In the air, a tenth of the yaw turns the body and 0.4 goes to the head; the rest is
		// consumed unused.
		m_body_angle.y += delta_x * 0.1f;
		m_head_angle.y += delta_x * 0.4f;
		m_turnInput.y -= delta_x;

		delta_x = Mathf.Min(Mathf.Abs(m_turnInput.x), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.x);
		m_head_angle.x += delta_x;
		m_turnInput.x -= delta_x;
		m_head_angle.x = Mathf.Min(100.0f, Mathf.Max(-100.0f, m_head_angle.x));

		m_plCrouching = false;
		m_plSprinting = false;

		// Keeps the fastest downward speed seen during the fall, for the landing effects.
		m_groundHitSpeed = Mathf.Max(-rigidbody.velocity.y, m_groundHitSpeed);

		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);

		if(m_moveInput.y > 0.5f) {
			// While Vertical is held up, the code first tries a ledge to hang from, then a step to
			// climb; both fill the ledge fields used by those states.
			if(FindLedge(out m_ledgePosition, out m_ledgeNormal, out m_ledgeClimbable, 1.5f, -1.0f)) {
				m_groundHitSpeed = 0.0f;

				// Ledge grabbing
				nextState = new StateDelegate(Movestate_Ledgehang);
				return;
			}
			if(FindStep(out m_ledgePosition, out m_ledgeNormal, out m_ledgeClimbable, -1.0f, -3.5f)) {
				m_ledgeClimbtime = 0.0f;
				m_groundHitSpeed = 0.0f;

				nextState = new StateDelegate(Movestate_Ledgeclimb);
				return;
			}
		}

		if(!m_grounded) {
			Vector3 rigidVelocity = rigidbody.velocity;
			Vector3 rigidVelocity_xz = new Vector3(rigidVelocity.x, 0.0f, rigidVelocity.z);

			// Air control adds input times deltaTime*10 to the current horizontal velocity instead
			// of replacing it.
			rigidVelocity_xz = transform.rotation * new Vector3(m_moveInput.x, 0.0f, m_moveInput.z) * Time.deltaTime * 10.0f;
			rigidVelocity.x += rigidVelocity_xz.x;
			rigidVelocity.z += rigidVelocity_xz.z;
			
			rigidbody.velocity = rigidVelocity;

			// FOV widens with fall speed; 20 units per second gives 3.6 degrees.
			m_head_fov = m_groundHitSpeed * 0.18f;
			
			nextState = new StateDelegate(Movestate_Fall);
			return;
		}

		// The landing punch grows with impact speed squared, so 20 gives a length of 8. Its x is
		// forced positive and at least 0.5, so its pitch always has the same sign.
		Vector3 temp_P = UnityEngine.Random.onUnitSphere * (m_groundHitSpeed * m_groundHitSpeed) * 0.02f;

		temp_P.x = Mathf.Abs(temp_P.x) + 0.5f;

		m_head_punch += temp_P;

		Debug.Log(m_groundHitSpeed);
		
		nextState = new StateDelegate(Movestate_Walk);
	}

	void Movestate_Ledgehang(out StateDelegate nextState)
	{
		// Partial turn user
		float delta_x = Mathf.Min(Mathf.Abs(m_turnInput.y), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.y);
		m_head_angle.y += delta_x * 0.5f;
		m_turnInput.y -= delta_x;
		// While hanging, only the head turns, at half rate, with yaw clamped to ±60 degrees.
		m_head_angle.y = Mathf.Min(60.0f, Mathf.Max(-60.0f, m_head_angle.y));

		delta_x = Mathf.Min(Mathf.Abs(m_turnInput.x), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.x);
		m_head_angle.x += delta_x * 0.5f;
		m_turnInput.x -= delta_x;
		m_head_angle.x = Mathf.Min(100.0f, Mathf.Max(-100.0f, m_head_angle.x));

		m_plCrouching = false;
		m_plSprinting = false;
		m_head_fov = 0.0f;

		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);

		
		// The body is made kinematic and pinned each step 1.2 units out along the ledge normal,
		// with its pivot one current height below the ledge.
		if(!rigidbody.isKinematic) {
			rigidbody.velocity = Vector3.zero;
			rigidbody.isKinematic = true;
		}

		transform.position = m_ledgePosition + m_ledgeNormal * 1.2f - new Vector3(0.0f, m_currentHeight, 0.0f);
		
		// Down drops to falling. A fresh up press climbs, but only if the ledge was marked
		// climbable.
		if(m_moveInput.y < -0.5f) {
			rigidbody.isKinematic = false;
			
			nextState = new StateDelegate(Movestate_Fall);
		} else if(m_moveInput.y > 0.5f && m_moveInput_Previous.y < 0.5f && m_ledgeClimbable) {
			rigidbody.isKinematic = false;
			m_ledgeClimbtime = 0.0f;

			nextState = new StateDelegate(Movestate_Ledgeclimb);
		} else {
			nextState = new StateDelegate(Movestate_Ledgehang);
		}
	}

	void Movestate_Ledgeclimb(out StateDelegate nextState)
	{
		// Partial turn user
		float delta_x = Mathf.Min(Mathf.Abs(m_turnInput.y), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.y);
		m_head_angle.y += delta_x * 0.5f;
		m_turnInput.y -= delta_x;
		m_head_angle.y = Mathf.Min(60.0f, Mathf.Max(-60.0f, m_head_angle.y));
		
		delta_x = Mathf.Min(Mathf.Abs(m_turnInput.x), 360.0f * Time.deltaTime) * Mathf.Sign(m_turnInput.x);
		m_head_angle.x += delta_x * 0.5f;
		m_turnInput.x -= delta_x;
		m_head_angle.x = Mathf.Min(100.0f, Mathf.Max(-100.0f, m_head_angle.x));

		m_plCrouching = false;
		m_plSprinting = false;
		m_head_fov = 0.0f;

		m_head_bob_speed = 0.1f;
		m_head_bob = 0.0f;
		m_rifle.SetHoldState(PlayerSniper_Rifle.HoldState.BUSY);


		Vector3 trPosition = transform.position;
		// Below the ledge, the body moves up and forward, at 24 units per second with a 0.02 s
		// step. Above it, the body moves forward with a slight downward bias while climb time
		// accumulates.
		if(trPosition.y < m_ledgePosition.y) {
			rigidbody.velocity = ((Vector3.up + transform.rotation * Vector3.forward) * 1200.0f) * Time.deltaTime;
		} else {
			m_ledgeClimbtime += Time.deltaTime;
			rigidbody.velocity = ((Vector3.down * 0.05f + transform.rotation * Vector3.forward) * 400.0f) * Time.deltaTime;
		}

		// Climbing ends when grounded or after 0.1 s above the ledge. A fifth of the horizontal
		// velocity is kept and vertical velocity is zeroed.
		if(m_grounded || m_ledgeClimbtime > 0.1f) {
			rigidbody.velocity = new Vector3(rigidbody.velocity.x * 0.2f, 0.0f, rigidbody.velocity.z * 0.2f);

			m_ledgeClimbtime = 0.0f;
			nextState = new StateDelegate(Movestate_Walk);
		} else {
			nextState = new StateDelegate(Movestate_Ledgeclimb);
		}
	}
}
