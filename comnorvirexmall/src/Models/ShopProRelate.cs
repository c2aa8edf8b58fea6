/*
 * Four string properties, all null by default, with no logic or checks.
 */
namespace com.norvirex.mall.Models
{
    public class ShopProRelate
    {
        public string Name { get; set; }

        public string propName { get; set; }

        public string Content { get; set; }

        public string inputValue { get; set; }
    }
}
