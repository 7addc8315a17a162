/*
 * Flashes a ScopeLight child now and then. A timer running at a random rate triggers each glint,
 * and the glint ramps up to full strength and then fades.
 */
using UnityEngine;

public class SniperEnemy : MonoBehaviour
{
	Transform m_lightGlint;
	float m_glintAmount;
	bool m_glintScope;
	float m_glintTimer;

	// Use this for initialization
	void Start()
	{
		m_lightGlint =  transform.Find("ScopeLight");
		m_lightGlint.light.intensity = 0.0f;
		m_glintTimer = 0.0f;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Random.value lies in [0,1], so the timer runs at 0.5 to 1.5 times real speed, giving
		// roughly 6.7 to 20 seconds between glints.
		m_glintTimer += Time.deltaTime * (Random.value + 0.5f);
		if(m_glintTimer > 10.0f) {
			m_glintScope = true;
			m_glintTimer = 0.0f;
		}

		if(m_glintScope) {
			// The rise and the fall each take 0.2 s; peak intensity is 2.
			m_glintAmount += 5.0f * Time.deltaTime;
			if(m_glintAmount > 1.0f) {
				m_glintAmount = 1.0f;
				m_glintScope = false;
			}
		} else {
			m_glintAmount -= 5.0f * Time.deltaTime;
			if(m_glintAmount < 0.0f) {
				m_glintAmount = 0.0f;
			}
		}

		m_lightGlint.light.intensity = m_glintAmount * 2.0f;
	}
}
