/*
 * Runs a single mouse-look state each frame. TurnX accumulates into body yaw and TurnY into the
 * pitch of the Camera child. That child is then set to the body's rotation plus pitch, 4.4 units
 * above the body's pivot.
 */
using UnityEngine;

public class PlayerSniper_Camera : MonoBehaviour
{
	protected Transform m_camera;
	protected Vector3 m_camera_angle;
	protected Vector3 m_camera_offset;
	protected Vector3 m_person_angle;

	/// <summary>
	/// Update stores the delegate each state writes here, so a state could hand control to another;
	/// this one always keeps itself.
	/// </summary>
	public delegate void StateDelegate(out StateDelegate nextState);
	StateDelegate m_state;

	void Lookstate_Normal(out StateDelegate nextState)
	{
		// Cursor position
		Screen.lockCursor = true;

		// Turn user

		m_person_angle.y += Input.GetAxis("TurnX");
		m_camera_angle.x -= Input.GetAxis("TurnY");

		transform.rotation = Quaternion.Euler(m_person_angle);
		// Pitch is composed after the body yaw, so looking up or down happens relative to where
		// the body faces.
		m_camera.rotation = (transform.rotation * Quaternion.Euler(m_camera_angle));
		// The offset is rotated by the body, and because it is purely vertical the camera stays
		// directly above the pivot.
		m_camera.position = transform.position + (transform.rotation * m_camera_offset);

		nextState = new StateDelegate(Lookstate_Normal);
	}


	// Use this for initialization
	void Start()
	{
		m_camera = transform.Find("Camera");
		m_camera_angle = new Vector3(0.0f, 0.0f, 0.0f);
		m_person_angle = new Vector3(0.0f, 0.0f, 0.0f);
		m_camera_offset = new Vector3(0.0f, 4.4f, 0.0f);

		m_state = new StateDelegate(Lookstate_Normal);
	}
	
	// Update is called once per frame
	void Update()
	{
		StateDelegate tempD;

		m_state(out tempD);
		m_state = tempD;
	}
}
