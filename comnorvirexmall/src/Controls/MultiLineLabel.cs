/*
 * Label whose Lines property reads and writes MaxLines, capping how many lines of text show.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 限定行数的文字
    /// </summary>
    public class MultiLineLabel : Label
    {
        public int Lines
        {
            get { return MaxLines; }
            set { MaxLines = value; }
        }
    }
}
