/*
 * Contract for scaling encoded image bytes to fit a maximum width and height.
 */
namespace com.norvirex.mall.Services
{
	public interface iReduceImage
	{
		byte[] ResizeImage(byte[] imageData, double maxWidth, double maxHeight);
	}
}
