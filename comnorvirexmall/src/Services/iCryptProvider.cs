/*
 * Contract for two MD5 string operations: CreateMD5 takes text and GetMD5 takes encypStr.
 */
namespace com.norvirex.mall.Services
{
	public interface iCryptProvider
	{
		string CreateMD5(string text);
		string GetMD5(string encypStr);
	}
}
