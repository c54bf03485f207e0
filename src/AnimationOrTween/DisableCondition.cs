namespace AnimationOrTween
{
	/// <summary>
	/// Used by TweenRotation/Position/Scale/Color
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// The signs match Direction: -1 for reverse, 1 for forward, 0 for neither.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
