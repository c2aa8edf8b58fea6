/*
 * Contract for a service that returns version data as a single string.
 */
namespace com.norvirex.mall.Services
{
	public interface iGetVersion
	{
		string GetVersionData();
	}
}
