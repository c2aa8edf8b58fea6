/*
 * An immutable pairing of a key with an amount, both set once in the constructor and exposed
 * read-only.
 */
namespace com.norvirex.mall.Views.Shopping
{
    /// <summary>
    /// 按店铺分组的购物车：店铺ID与该店铺的商品金额
    /// </summary>
    public class ShopAmount<TKey, TValue>
    {
        public ShopAmount(TKey key, TValue amount)
        {
            Key = key;
            BuyAmount = amount;
        }

        public TKey Key { get; }

        public TValue BuyAmount { get; }
    }
}
