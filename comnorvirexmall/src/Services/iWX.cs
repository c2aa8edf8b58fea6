/*
 * Contract for WX login, a payment call taking pay id, nonce string, sign and timestamp, text and
 * web-page sharing, and a Visible check.
 */
namespace com.norvirex.mall.Services
{
	public interface iWX
	{
		void WXLogin();

		void WXPay(string resultPayid, string resultNoncestr, string resultSign, string timestamp);

		void shareText(string text, string tag);

		void shareWebPage(string url, string webpageTitle, string webpageDesc, string tag, string imgurl);

		bool Visible();
	}
}
