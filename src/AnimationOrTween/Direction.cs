namespace AnimationOrTween
{
	/// <summary>
	/// Play direction.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Reverse and Forward are opposite in sign, and Toggle sits at zero between them.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
