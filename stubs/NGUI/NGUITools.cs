// Stands in for NGUI's NGUITools (AddChild, Destroy) and UICamera's event state, which the host sets.
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		Transform t = go.transform;
		Vector3 pos = t.localPosition, scale = t.localScale;
		t.parent = parent.transform;
		t.localPosition = pos;
		t.localScale = scale;
		go.layer = parent.layer;
		return go;
	}

	// Leaves the parent at once, so the caller sees childCount drop before the object is gone.
	public static void Destroy(GameObject go)
	{
		go.transform.parent = null;
		Object.Destroy(go);
	}
}

public static class UICamera
{
	static Camera mCamera;
	public static Vector2 lastEventPosition;

	public static Camera currentCamera
	{
		get
		{
			if (mCamera == null) mCamera = new GameObject("UICamera").AddComponent<Camera>();
			return mCamera;
		}
	}
}
