/*
 * Defines the two orientation values a line can take, horizontal or vertical.
 */
namespace mPass.Controls
{
	public enum LineOrientation
	{
		Horizontal,
		Vertical
	}
}
