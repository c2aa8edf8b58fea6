/*
 * Plain data holder of three name and code string pairs; the class checks nothing, so any of the
 * six strings may be null.
 */
namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 三级分类的一行，最多三个分类；名称为空的格子不显示
    /// </summary>
    public class CatagoryNew
    {
        public string Name1 { get; set; }

        public string code1 { get; set; }

        public string Name2 { get; set; }

        public string code2 { get; set; }

        public string Name3 { get; set; }

        public string code3 { get; set; }
    }
}
