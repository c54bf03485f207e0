using UnityEngine;

// シーン上の T の最初のインスタンスを一度だけ探して持っておく
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
	static T instance;

	public static T Instance {
		get {
			// 破棄されたものは == null になるので探し直す
			if (instance == null) {
				instance = FindObjectOfType<T> ();
			}
			return instance;
		}
	}
}
