// Stands in for NGUI's UIButton: an enabled flag, the normal sprite (shown on the object's UISprite) and the
// onClick delegates, run when the button is clicked while enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	string mNormalSprite;

	public string normalSprite
	{
		get => mNormalSprite;
		set { mNormalSprite = value; GetComponent<UISprite>().spriteName = value; }
	}

	public void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}
