/*
 * The two shapes a touch sprite can take: oval or rectangle.
 */
namespace InControl
{
	public enum TouchSpriteShape
	{
		Oval = 0,
		Rectangle = 1
	}
}
