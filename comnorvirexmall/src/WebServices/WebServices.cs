// The models import this namespace; nothing of the web API needs a type here yet.
namespace com.norvirex.mall.WebServices
{
}
