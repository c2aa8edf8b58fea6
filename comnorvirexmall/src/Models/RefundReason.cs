/*
 * img holds an image file name that defaults to icon_CarNoCheck.png, and it is the only property
 * here that notifies bindings when set.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    public class RefundReason : BindableObject
    {
        public int id { get; set; }


        public string Reason { get; set; }


        public int State { get; set; }

        public int IsRefundYF { get; set; }
        private string _img = "icon_CarNoCheck.png";
        public string img
        {
            get { return _img; }
            set 
            {
                _img = value;
                OnPropertyChanged("img");
            }
        }
    }
}
