/*
 * Five end styles: a closed polygon or line, and three open-end shapes.
 */
namespace ClipperLib
{
	public enum EndType
	{
		etClosedPolygon, 
		etClosedLine, 
		etOpenButt, 
		etOpenSquare, 
		etOpenRound
	}
}
