/*
 * Four fill rules; pftEvenOdd is zero, so it is the default value.
 */
namespace ClipperLib
{
	public enum PolyFillType
	{
		pftEvenOdd, 
		pftNonZero, 
		pftPositive, 
		pftNegative
	}
}
