/*
 * Contract for a scan operation that completes asynchronously with a string result.
 */
using System.Threading.Tasks;

namespace com.norvirex.mall.Services
{
	public interface IScanner
	{
		Task<string> Scan();
	}
}
