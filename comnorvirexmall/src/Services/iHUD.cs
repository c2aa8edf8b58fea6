/*
 * Contract for on-screen messages, with status, success, error and toast variants, plus Dismiss.
 */
namespace com.norvirex.mall.Services
{
	public interface iHUD
	{
		void Show_StatusMessage(string StatusMessage);
		void Show_Success(string Message);
		void Show_Error(string Message);
		void Show_Toast(string Message);
		void Dismiss();
	}
}
