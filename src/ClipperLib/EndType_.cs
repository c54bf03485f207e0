/*
 * Separate four-value end style type; its values don't convert implicitly to EndType.
 */
namespace ClipperLib
{
	public enum EndType_
	{
		etClosed,
		etButt, 
		etSquare,
		etRound
	}
}
