// Stands in for NGUI's UITweener and its TweenAlpha, TweenPosition and TweenScale: a factor runs from 0 to 1
// (or back) over `duration` in Update; at the end the tween samples its end value, disables itself and runs
// onFinished. ignoreTimeScale (NGUI's default) advances by the unscaled frame time.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, BounceOut }

	static UITweener current;
	public Method method;
	public bool ignoreTimeScale = true;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mFactor;
	float mDirection = 1f;

	public void PlayForward() => Play(1f);
	public void PlayReverse() => Play(-1f);

	void Play(float direction)
	{
		mDirection = direction;
		enabled = true;
		Update();
	}

	public void ResetToBeginning()
	{
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor);
	}

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		mFactor += duration == 0f ? mDirection : mDirection * delta / duration;
		if (duration != 0f && mFactor >= 0f && mFactor <= 1f)
		{
			Sample(mFactor);
			return;
		}
		mFactor = System.Math.Clamp(mFactor, 0f, 1f);
		Sample(mFactor);
		enabled = false;
		if (current == this) return;
		// As NGUI: the delegates run from a detached list and stay registered afterwards, after any a
		// delegate registered meanwhile.
		UITweener before = current;
		current = this;
		List<EventDelegate> finished = onFinished;
		onFinished = new List<EventDelegate>();
		EventDelegate.Execute(finished);
		foreach (EventDelegate d in finished)
			if (!onFinished.Contains(d)) onFinished.Add(d);
		current = before;
	}

	void Sample(float factor)
	{
		if (method == Method.BounceOut) factor = 1f - Bounce(1f - factor);
		OnUpdate(factor);
	}

	static float Bounce(float v)
	{
		if (v < 0.363636f) return 7.5685f * v * v;
		if (v < 0.727272f) { v -= 0.545454f; return 7.5625f * v * v + 0.75f; }
		if (v < 0.90909f) { v -= 0.818181f; return 7.5625f * v * v + 0.9375f; }
		v -= 0.9545454f;
		return 7.5625f * v * v + 0.984375f;
	}

	protected abstract void OnUpdate(float factor);

	// Reuses (or adds) the tween and restarts it forward; duration 0 jumps to the end without onFinished.
	protected static T Begin<T>(GameObject go, float duration, System.Action<T> setRange) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.enabled = true;
		setRange(comp);
		if (duration <= 0f)
		{
			comp.Sample(1f);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;
	float mAlpha = 1f;

	// The alpha of the object's widget; an object without one keeps its own.
	public float value
	{
		get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : mAlpha; }
		set { UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; mAlpha = value; }
	}

	protected override void OnUpdate(float f) => value = from + (to - from) * f;

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) =>
		Begin<TweenAlpha>(go, duration, c => { c.from = c.value; c.to = alpha; });
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	public Vector3 value { get => transform.localPosition; set => transform.localPosition = value; }

	protected override void OnUpdate(float f) => value = from * (1f - f) + to * f;

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) =>
		Begin<TweenPosition>(go, duration, c => { c.from = c.value; c.to = pos; });
}

public class TweenScale : UITweener
{
	public Vector3 from = new Vector3(1f, 1f, 1f), to = new Vector3(1f, 1f, 1f);

	public Vector3 value { get => transform.localScale; set => transform.localScale = value; }

	protected override void OnUpdate(float f) => value = from * (1f - f) + to * f;

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale) =>
		Begin<TweenScale>(go, duration, c => { c.from = c.value; c.to = scale; });
}
