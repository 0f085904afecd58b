/*
 * Turns a completed mouse click on the object into the HandleButtonTriggered event, when anything
 * has subscribed.
 */
using UnityEngine;

public class NoButton : MonoBehaviour {

	public delegate void OnAction();
	public event OnAction HandleButtonTriggered;

	private void OnMouseUpAsButton() {

		if (HandleButtonTriggered != null) {

			HandleButtonTriggered();
		}
	}
}
