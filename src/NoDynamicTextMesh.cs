/*
 * Sets the attached tk2d text mesh's text, first passing it through NoUtil's comma formatting when
 * mIsCommaSeperated is on, then commits it.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dTextMesh))]
[AddComponentMenu("Prisavio/Gui/NoDynamicTextMesh")]
public class NoDynamicTextMesh : MonoBehaviour {

    public bool mIsCommaSeperated;

	private tk2dTextMesh mTextMesh;

	void Awake() {
	
		mTextMesh = GetComponent<tk2dTextMesh>();
    }

    public void SetText(string inString) {

        if (mIsCommaSeperated) {

            mTextMesh.text = NoUtil.GetComaSeperatedValue(inString);
        }
        else {

            mTextMesh.text = inString;
        }
        
        // Commit applies the new text to the mesh.
        mTextMesh.Commit();
    }
}
