/*
 * Names the four boolean operations a clip can combine polygons with.
 */
namespace ClipperLib
{
	public enum ClipType
	{
		ctIntersection,
		ctUnion, 
		ctDifference, 
		ctXor
	}
}
