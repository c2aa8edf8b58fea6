using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 输入框
    /// </summary>
    public class MyEntry : Entry
    {
    }
}
