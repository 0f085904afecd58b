/*
 * Flashes a highlight copy of a background object whenever the required NoButton fires. Awake
 * clones the background once, places it at the original's pose, tints it and hides it. Each
 * trigger then shows the clone for mTime seconds through a coroutine.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(NoButton))]
public class NoButtonHighlight : MonoBehaviour {

	public GameObject mButtonBackground;
	private GameObject mGameObject;

	public Color mColor = Color.white;

	public float mOffset = -0.1f;
	public float mTime = 0.1f;

	// Use this for initialization
	void Awake () {
		
		mGameObject = (GameObject)Instantiate(mButtonBackground);
		mGameObject.name = "Highlight";

		mGameObject.transform.parent = mButtonBackground.transform.parent;
		mGameObject.transform.position = mButtonBackground.transform.position;
		mGameObject.transform.rotation = mButtonBackground.transform.rotation;

		// Moves the clone along its own local z by mOffset (default -0.1), so it does not sit at
		// exactly the same depth as the original.
		mGameObject.transform.Translate(0, 0, mOffset);

		if(mGameObject.GetComponent<tk2dSprite>() != null) {

            mGameObject.GetComponent<tk2dSprite>().color = mColor;
        }
        else if(mGameObject.GetComponent<tk2dSlicedSprite>() != null) {

            mGameObject.GetComponent<tk2dSlicedSprite>().color = mColor;
        }

		GetComponent<NoButton>().HandleButtonTriggered += OnButtonTriggered;

		mGameObject.SetActive(false);
	}

	private void OnButtonTriggered() {

		StartCoroutine(UpdateHighlight());
	}

	private IEnumerator UpdateHighlight() {

		mGameObject.SetActive(true);
		// Overlapping triggers start separate coroutines, so an earlier one can hide the clone
		// before a later one's full mTime has passed.
		yield return new WaitForSeconds(mTime);
		mGameObject.SetActive(false);
    }
}
