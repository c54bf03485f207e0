/*
 * Left-or-right side marker, visible only within this assembly.
 */
namespace ClipperLib
{
	enum EdgeSide
	{
		esLeft, 
		esRight
	};
}
