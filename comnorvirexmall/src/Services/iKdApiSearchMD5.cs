/*
 * Contract for an MD5 helper that takes a string and a charset name.
 */
namespace com.norvirex.mall.Services
{
	public interface iKdApiSearchMD5
	{
		string KdApiMD5(string str, string charset);
	}
}
