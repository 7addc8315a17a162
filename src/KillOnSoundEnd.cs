using UnityEngine;

public class KillOnSoundEnd : MonoBehaviour
{
	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start ()
	{
		// Without an AudioSource only this component is removed and the object stays.
		if (!audio)
		{
			Destroy(this);
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{
		// Removes the whole sound object once playback stops; Start's Destroy(this) waits for the frame's
		// end, so an object without an AudioSource can still get this call.
		if (audio && !audio.isPlaying)
		{
			Destroy(this.gameObject);
		}
	}
}
