// Stands in for NGUI's widgets (UIRect, UIWidget, UILabel, UISprite, UISpriteData, UIAtlas). The atlases are
// missing art, so every named sprite measures 80 x 80 with no padding.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
	public abstract void SetRect(float x, float y, float width, float height);
}

public class UIWidget : UIRect
{
	public Color color = Color.white;

	public override float alpha { get => color.a; set => color.a = value; }

	// As NGUI with a centred pivot: (x, y) is the lower-left corner, the widget's position its centre.
	public override void SetRect(float x, float y, float width, float height)
	{
		transform.localPosition = new Vector3(x + width * 0.5f, y + height * 0.5f, transform.localPosition.z);
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;

	public UISpriteData GetAtlasSprite() => string.IsNullOrEmpty(spriteName) ? null : new UISpriteData { width = 80, height = 80 };
}

public class UISpriteData
{
	public int width, height, paddingLeft, paddingRight, paddingTop, paddingBottom;
}

public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;
}
