// Stands in for the community CameraFade script: the screen fades are drawing only, so nothing is kept and
// nothing waits on them.
using UnityEngine;

public class CameraFade : MonoBehaviour
{
	public void FadeIn(float time, float delay) { }
	public void FadeOut() { }
	public void FadeOut(float time, float delay) { }
}
