using UnityEngine;

public class MyCustomAsset : ScriptableObject {

	public string messages;
	public MyCustomAssetInnerClass[] inner;
}

 /// <summary>
 /// Holds the same movement fields as one c1_ or c2_ set in MC_MonstersInnerClass. Serializable, so
 /// the entries are stored inside the asset.
 /// </summary>
 [System.Serializable]
 public class MyCustomAssetInnerClass {

	public int ix;							// 敵キャラ番号
	public ma2Global.CircleMove mode;			// 移動形
	public int size;						// ジャンプ力（大きさ）
	public int speed_h;
	public int speed_v;
}
