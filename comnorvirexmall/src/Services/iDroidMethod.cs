/*
 * Contract exposing one platform action, CloseApp, with no arguments or result.
 */
namespace com.norvirex.mall.Services
{
	public interface iDroidMethod
	{
		void CloseApp();
	}
}
