// Stands in for NGUI's UIPanel, UIScrollView, UIGrid and SpringPanel. The host's drag messages move the
// scroll view on its movable axes; releasing a drag keeps the view within its content and fires onStoppedMoving.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Transform cachedTransform => transform;
	public GameObject cachedGameObject => gameObject;
}

public class UIScrollView : MonoBehaviour
{
	public System.Action onStoppedMoving;
	Vector3? mStart;
	bool mMoved;

	// The game's one scroll view (the route) moves sideways.
	public bool canMoveHorizontally => true;
	public bool canMoveVertically => false;

	void Awake() => mStart ??= transform.localPosition;

	public void ResetPosition()
	{
		mStart ??= transform.localPosition;
		transform.localPosition = mStart.Value;
	}

	void OnPress(bool pressed)
	{
		if (!pressed) Stop();
	}

	void OnDragStart() => mMoved = false;

	void OnDrag(Vector2 delta)
	{
		Vector3 p = transform.localPosition;
		if (canMoveHorizontally) p.x += delta.x;
		if (canMoveVertically) p.y += delta.y;
		transform.localPosition = p;
		mMoved = true;
	}

	void OnDragEnd() => Stop();

	void Stop()
	{
		if (!mMoved) return;
		mMoved = false;
		Restrict();
		onStoppedMoving?.Invoke();
	}

	// As NGUI's RestrictWithinBounds on release: the content (the cells under this view's children) keeps the
	// view covered, so the view's centre goes back between the outermost cells.
	void Restrict()
	{
		float lx = float.MaxValue, hx = float.MinValue, ly = float.MaxValue, hy = float.MinValue;
		foreach (Transform g in transform)
			foreach (Transform c in g)
			{
				Vector3 v = mStart.Value - g.localPosition - c.localPosition;
				lx = System.Math.Min(lx, v.x); hx = System.Math.Max(hx, v.x);
				ly = System.Math.Min(ly, v.y); hy = System.Math.Max(hy, v.y);
			}
		if (lx > hx) return;
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(System.Math.Clamp(p.x, lx, hx), System.Math.Clamp(p.y, ly, hy), p.z);
	}
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	// One row, in child order, skipping inactive children (NGUI's default).
	public void Reposition()
	{
		int i = 0;
		foreach (Transform t in transform)
			if (t.gameObject.activeSelf) t.localPosition = new Vector3(cellWidth * i++, 0f, t.localPosition.z);
	}
}

public class SpringPanel : MonoBehaviour
{
	Vector3 mTarget;
	float mStrength;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.mTarget = pos;
		sp.mStrength = strength;
		sp.enabled = true;
		return sp;
	}

	// NGUI's spring: per millisecond the position closes 0.001 x strength of the gap (unscaled time); it snaps
	// to the target once within 0.1.
	void Update()
	{
		float keep = (float)System.Math.Pow(1.0 - System.Math.Min(1.0, 0.001 * mStrength), Time.unscaledDeltaTime * 1000f);
		Vector3 d = (transform.localPosition - mTarget) * keep;
		if (d.x * d.x + d.y * d.y + d.z * d.z < 0.01f)
		{
			d = new Vector3(0f, 0f, 0f);
			enabled = false;
		}
		transform.localPosition = mTarget + d;
	}
}
