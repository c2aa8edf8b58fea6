/*
 * Holds one product tile as an immutable set of five generically typed values: guid, image, name,
 * shop price and market price. Each value is set once in the constructor and exposed only through
 * get-only properties.
 */
namespace com.norvirex.mall.Views.Index
{
    /// <summary>
    /// 商品格子：Guid、缩略图、名称、售价、市场价
    /// </summary>
    public class ProductCell<T1, T2, T3, T4, T5>
    {
        public ProductCell(T1 guid, T2 image, T3 name, T4 price, T5 marketPrice)
        {
            Guid = guid;
            sImage = image;
            Name = name;
            shopPrice = price;
            MarketPrice = marketPrice;
        }

        public T1 Guid { get; }

        public T2 sImage { get; }

        public T3 Name { get; }

        public T4 shopPrice { get; }

        public T5 MarketPrice { get; }
    }
}
