/*
 * Units for touch measurements, either a percentage or a pixel count.
 */
namespace InControl
{
	public enum TouchUnitType
	{
		Percent = 0,
		Pixels = 1
	}
}
