/*
 * Holds three text arrays; the const counts aren't serialized and don't size them.
 */
using UnityEngine;

[System.Serializable]
public class NSD_TutorialInfo : ScriptableObject {
	public const int N_TUTORIAL_TEXTS = 7;
	public const int N_FINAL_TEXTS = 2;

	public string[] tutorial_text;
	public string[] final_text;

	public const int N_CLEAR_TEXT = 10;
	public string[] clear_text;

}
