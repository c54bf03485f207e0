/*
 * Stores objects as JSON strings in PlayerPrefs and reads them back. Save writes to disk on every
 * call, and Load returns null for an absent key.
 */
using UnityEngine;
using Newtonsoft.Json;

// オブジェクトを JSON にして PlayerPrefs に保存する
public static class PrefsSerialize {
	public static void Save<T> (string key, T obj) {
		PlayerPrefs.SetString (key, JsonConvert.SerializeObject (obj));
		PlayerPrefs.Save ();
	}

	// キーが無ければ null
	public static T Load<T> (string key) where T : class {
		if (!PlayerPrefs.HasKey (key)) {
			return null;
		}
		return JsonConvert.DeserializeObject<T> (PlayerPrefs.GetString (key));
	}
}
