/*
 * Each physics step runs the current movement state and keeps the state it hands back.
 * Movestate_Walk is the only state and always returns itself.
 */
using UnityEngine;

public class PlayerSimple_Movement : MonoBehaviour
{
	public delegate void StateDelegate(out StateDelegate nextState);
	StateDelegate m_state;

	// Use this for initialization
	void Start()
	{
		m_state = new StateDelegate(Movestate_Walk);
	}
	
	void FixedUpdate()
	{
		StateDelegate tempD;

		m_state(out tempD);
		m_state = tempD;
	}


	void Movestate_Walk(out StateDelegate nextState)
	{
		Vector3 moveDir = new Vector3(Input.GetAxis("MoveY"), 0.0f, -Input.GetAxis("MoveX"));

		// Input of magnitude 0.3 or less is a dead zone and stops the body; anything above moves
		// at full speed.
		if (moveDir.magnitude > 0.3f) {
			moveDir = moveDir.normalized;
		} else {
			moveDir = Vector3.zero;
		}

		rigidbody.velocity = (transform.rotation *  moveDir) * Time.deltaTime * 600.0f;

		// Expected next state functions
		nextState = new StateDelegate(Movestate_Walk);
	}
}
