namespace com.norvirex.mall.Views.CommonView
{
    public partial class CategoryView
    {
        /// <summary>
        /// 本视图代码里的 Style.X 指 Controls.Style 的字号；没有它，Style 会找到继承来的 VisualElement.Style 属性
        /// </summary>
        new static class Style
        {
            public static double TitleFontSize => Controls.Style.TitleFontSize;
            public static double FontSize => Controls.Style.FontSize;
            public static double ThreeFontSize => Controls.Style.ThreeFontSize;
        }
    }
}
