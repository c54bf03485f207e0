/*
 * Three corner styles; jtSquare is zero, so it is the default value.
 */
namespace ClipperLib
{
	public enum JoinType
	{
		jtSquare, 
		jtRound, 
		jtMiter
	}
}
