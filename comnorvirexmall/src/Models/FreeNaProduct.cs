using System;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A free-take product: the helpers needed to take it free, its price and end time, and the
    /// display fields the campaign page fills in; the countdown fields notify the list as they tick.
    /// </summary>
    public class FreeNaProduct : BaseModel
    {
        public string ProductGuid { get; set; }

        public string ProductName { get; set; }

        public string ProductImg { get; set; }

        public decimal ShopPrice { get; set; }

        /// <summary>
        /// 助力人数，达到即可领取
        /// </summary>
        public int Number { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// 商品活动页面
        /// </summary>
        public string Url { get; set; }

        public string FreeNumber { get; set; }

        public double width { get; set; }

        public string ShopPriceData { get; set; }

        public string BtnName { get; set; }

        private string _Timed;
        public string Timed
        {
            get { return _Timed; }
            set { _Timed = value; OnPropertyChanged("Timed"); }
        }

        private string _Timeh;
        public string Timeh
        {
            get { return _Timeh; }
            set { _Timeh = value; OnPropertyChanged("Timeh"); }
        }

        private string _Timem;
        public string Timem
        {
            get { return _Timem; }
            set { _Timem = value; OnPropertyChanged("Timem"); }
        }

        private string _Times;
        public string Times
        {
            get { return _Times; }
            set { _Times = value; OnPropertyChanged("Times"); }
        }
    }
}
