// Stands in for the community CameraFade script: a fade level (0 clear, 1 black) that moves over time after an
// optional delay. Nothing is drawn and nothing waits on it.
using UnityEngine;

public class CameraFade : MonoBehaviour
{
	public float level;
	float mFrom, mTo, mDuration, mTime;

	public void FadeIn(float time, float delay) => Fade(1f, 0f, time, delay);
	public void FadeOut() => FadeOut(1f, 0f);
	public void FadeOut(float time, float delay) => Fade(level, 1f, time, delay);

	void Fade(float from, float to, float time, float delay)
	{
		mFrom = from;
		mTo = to;
		mDuration = time;
		mTime = -delay;
	}

	void Update()
	{
		mTime += Time.deltaTime;
		if (mTime >= 0f) level = mTime >= mDuration ? mTo : mFrom + (mTo - mFrom) * mTime / mDuration;
	}
}
