namespace AnimationOrTween
{
	/// <summary>
	/// Used by TweenRotation/Position/Scale/Color
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// DoNothing is 0, so an unset field defaults to it.
		/// </summary>
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}
}
