/*
 * Represents one cart line as a bindable model: most fields are plain auto-properties, while
 * BuyNumber, BuySum and CheckBoxImg raise PropertyChanged through BaseModel on each set so a bound
 * list row redraws. Nothing here links them: setting BuyNumber does not recompute BuySum, so code
 * that changes the quantity must set the subtotal itself.
 */
using System;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 购物车中的一件商品。勾选、数量和小计在列表中就地修改，所以它们发出变更通知。
    /// </summary>
    public class ShoppingCart : BaseModel
    {
        public Guid Guid { get; set; }

        public string ProductGuid { get; set; }

        public string Name { get; set; }

        public string OriginalImge { get; set; }

        public string ShopID { get; set; }

        public string ShopName { get; set; }

        public string MemLoginID { get; set; }

        public decimal BuyPrice { get; set; }

        public decimal MarketPrice { get; set; }

        /// <summary> 库存，null 表示未知 </summary>
        public int? RepertoryCount { get; set; }

        public string SpecificationName { get; set; }

        public string SpecificationValue { get; set; }

        /// <summary> 单件税费 </summary>
        public string SuiFei { get; set; }

        /// <summary> 给卖家的留言 </summary>
        public string leirong { get; set; }

        /// <summary>
        /// CheckBoxFlag raises no change notification, so only CheckBoxImg changes redraw the tick;
        /// nothing here keeps the two in step.
        /// </summary>
        public bool CheckBoxFlag { get; set; }

        public double width { get; set; }

        public double height { get; set; }

        /// <summary>
        /// The notification fires on each set, even when the value is unchanged.
        /// </summary>
        private int _BuyNumber;
        public int BuyNumber
        {
            get { return _BuyNumber; }
            set
            {
                _BuyNumber = value;
                OnPropertyChanged("BuyNumber");
            }
        }

        private decimal _BuySum;
        public decimal BuySum
        {
            get { return _BuySum; }
            set
            {
                _BuySum = value;
                OnPropertyChanged("BuySum");
            }
        }

        /// <summary>
        /// Starts as the unchecked icon, matching CheckBoxFlag's default of false.
        /// </summary>
        private string _CheckBoxImg = "icon_CarNoCheck.png";
        public string CheckBoxImg
        {
            get { return _CheckBoxImg; }
            set
            {
                _CheckBoxImg = value;
                OnPropertyChanged("CheckBoxImg");
            }
        }
    }
}
