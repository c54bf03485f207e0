/*
 * Marks a path as subject or clip; ptSubject is the zero default.
 */
namespace ClipperLib
{
	public enum PolyType
	{
		ptSubject, 
		ptClip
	}
}
