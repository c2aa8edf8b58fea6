/*
 * Contract for URL actions: open a local URL, open a given URL, or fetch string data.
 */
namespace com.norvirex.mall.Services
{
	public interface iOpenUrl
	{
		void OpenLocalUrl();

		void OpenLocal(string url);

		string GetSyncData(string url);
	}
}
