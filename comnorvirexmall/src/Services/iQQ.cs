/*
 * Contract for QQ login and for sharing a URL with title, description, image URL and tag.
 */
namespace com.norvirex.mall.Services
{
	public interface iQQ
	{
		void QQLogin();


		void QQShare(string url, string title, string desc, string imgurl, string tag);
	}
}
