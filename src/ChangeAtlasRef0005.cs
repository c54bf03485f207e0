using UnityEngine;

/// <summary>
/// Points ReferenceAtlas at an SD, HD or SHD atlas loaded from Resources, picked by screen height.
/// It runs in Awake so the switch happens before other components start.
/// </summary>
public class ChangeAtlasRef0005 : MonoBehaviour {
	
	
	/// <summary>
	/// Heights of 960 or more use HD and 2048 or more use SHD, e.g. 1136 uses HD and 2048 uses SHD.
	/// </summary>
	private int HDResolutionCutOff = 960;
	private int SHDResolutionCutOff = 2048;

	private bool disableInEditor = false;

	public UIAtlas ReferenceAtlas = null;
	public string SDAtlasName = null;
	public string HDAtlasName = null;
	public string SHDAtlasName = null;

	private UIAtlas ReplacementAtlas;
	// Use this for initialization
	void Awake () {
		


		GameObject msg_obj = GameObject.Find("AtlasMessage");
		// The on-screen message label is optional; without it only the atlas is switched.
		UILabel msg_label = msg_obj != null ? msg_obj.GetComponent<UILabel>() : null;

		// check disableInEditor flag
		if (disableInEditor && Application.isEditor) {return;}
		Debug.Log ("width = " + Screen.width + " height = " + Screen.height);

		// check if the screen resolution height is above the cutoff
		if (Screen.height >= SHDResolutionCutOff) {
			// if so, load the texture from the SHD folder within resources.
			ReplacementAtlas = Resources.Load(SHDAtlasName, typeof(UIAtlas)) as UIAtlas;

			if (msg_label != null) {
				msg_label.text = "Setting texture to SHD.\nwidth = " + Screen.width + " height = " + Screen.height;
			}

		} else if(Screen.height >= HDResolutionCutOff) {
			// if so, load the texture from the HD folder within resources.
			ReplacementAtlas = Resources.Load(HDAtlasName, typeof(UIAtlas)) as UIAtlas;

			if (msg_label != null) {
				msg_label.text = "Setting texture to HD.\nwidth = " + Screen.width + " height = " + Screen.height;
			}

		} else {
			// otherwise load the texture from the SD folder within resources.
			ReplacementAtlas = Resources.Load(SDAtlasName, typeof(UIAtlas)) as UIAtlas;

			if (msg_label != null) {
				msg_label.text = "Setting texture to SD.\nwidth = " + Screen.width + " height = " + Screen.height;
			}
		}

		// change the reference atlas to the loaded replacement atlas
		ReferenceAtlas.replacement = ReplacementAtlas;
	}
	

}
