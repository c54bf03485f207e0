// Stands in for iTween. The game starts no iTween animation, so pausing and resuming have nothing to act on.
public static class iTween
{
	public static void Pause() { }
	public static void Resume() { }
}
