/*
 * Resizes the attached sliced sprite once at Start, so that it covers a fraction of the
 * screen-space camera's view on either or both axes. mSize holds those fractions.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSlicedSprite))]
[AddComponentMenu("Prisavio/Gui/NoScreenSpaceSlicedSprite")]

public class NoScreenSpaceSlicedSprite : MonoBehaviour {

	public Vector2 mSize;

    public bool mIsXScreen = true;
    public bool mIsYScreen = true;

	void Start () {
		
		NoScreenSpaceCamera tCamera = GameObject.FindObjectOfType(typeof(NoScreenSpaceCamera)) as NoScreenSpaceCamera;
		SizeSprite(tCamera);
	}

	private void SizeSprite(NoScreenSpaceCamera inCamera) {

		// With no such camera in the scene, the sprite keeps its authored dimensions.
		if(inCamera == null) {

			return;
		}

        Camera tTheCamera = inCamera.GetComponent<Camera>();
		tk2dSlicedSprite tSlicedSprite = GetComponent<tk2dSlicedSprite>();

		float tPixPerWU = tSlicedSprite.Collection.halfTargetHeight;

		int tX = (int)tSlicedSprite.dimensions.x;
		int tY = (int)tSlicedSprite.dimensions.y;

        if (mIsXScreen) {

            // halfTargetHeight serves as pixels per world unit. For example, orthographicSize 5,
            // aspect 1.5, mSize.x 0.5 and 100 pixels per unit give a width of 5*2*1.5*0.5*100 =
            // 750.
            tX = (int)(tTheCamera.orthographicSize * 2 * tTheCamera.aspect * mSize.x * tPixPerWU);
        }

        if (mIsYScreen) {

            tY = (int)(tTheCamera.orthographicSize * 2 * mSize.y * tPixPerWU);
        }

        tSlicedSprite.dimensions = new Vector2(tX, tY);
	}
}
