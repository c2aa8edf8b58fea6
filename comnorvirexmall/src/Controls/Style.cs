/*
 * Shared font sizes that pages read. They are static fields, not constants, so they can change at
 * run time.
 */
namespace com.norvirex.mall.Controls
{
    /// <summary>
    /// 文字大小
    /// </summary>
    public static class Style
    {
        public static double TitleFontSize = 18;
        public static double FontSize = 16;
        public static double TwoFontSize = 14;
        public static double ThreeFontSize = 13;
        public static double FourFontSize = 12;
        public static double DistributionFontSize = 12;
        public static double PromptFontSize = 15;
    }
}
