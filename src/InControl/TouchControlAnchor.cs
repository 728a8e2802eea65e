/*
 * Nine anchor points, numbered top to bottom in the left, center, then right columns.
 */
namespace InControl
{
	public enum TouchControlAnchor
	{
		TopLeft = 0,
		CenterLeft = 1,
		BottomLeft = 2,
		TopCenter = 3,
		Center = 4,
		BottomCenter = 5,
		TopRight = 6,
		CenterRight = 7,
		BottomRight = 8
	}
}
