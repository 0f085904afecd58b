/*
 * Waits mDelayTime seconds after scene start, then loads the Hub scene.
 */
using UnityEngine;
using System.Collections;

public class Splash : MonoBehaviour {
	public float mDelayTime = 1f;

	// Use this for initialization
	void Start () {
		StartCoroutine(Load());
	}

	IEnumerator Load () {
		// Uses scaled time, so a timeScale of zero stalls it.
		yield return new WaitForSeconds(mDelayTime);
		Application.LoadLevel("Hub");
	}
}
