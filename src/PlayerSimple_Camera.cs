/*
 * Runs a one-state mouse-look machine. Each frame Update calls the current state delegate and
 * keeps the delegate it hands back. The state turns the body's yaw from TurnX and the Camera
 * child's pitch from TurnY, then places that child above the body.
 */
using UnityEngine;

public class PlayerSimple_Camera : MonoBehaviour
{
	protected Transform m_camera;
	protected Vector3 m_camera_angle;
	protected Vector3 m_camera_offset;
	protected Vector3 m_person_angle;

	/// <summary>
	/// A state passes out the state to run next frame; Lookstate_Normal always passes out itself.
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
		// The body yaw is multiplied by the pitch, so pitch is applied in the body's own frame and
		// follows its heading.
		m_camera.rotation = (transform.rotation * Quaternion.Euler(m_camera_angle));
		// The 4.4-unit offset is rotated with the body, so the camera stays on its vertical axis
		// at head height.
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
