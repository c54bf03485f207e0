/*
 * Two-value direction flag; with no access modifier, the enum is assembly-internal.
 */
namespace ClipperLib
{
	enum Direction
	{
		dRightToLeft, 
		dLeftToRight
	};
}
