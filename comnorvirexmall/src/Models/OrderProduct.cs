/*
 * Holds one purchased line of an order for display and input in the UI. Plain auto-properties
 * carry the product, price, quantity, shop and shipping data. A smaller group of properties
 * carries the buyer's rating choice and up to five attached pictures. InState, PoorState,
 * GoodState and Img1 to Img5 call OnPropertyChanged with their own name in each setter, so bound
 * views refresh when they change. The other properties do not notify. Each picture exists twice:
 * as raw bytes in Img1Byte to Img5Byte and as a displayable ImageSource in Img1 to Img5, and
 * nothing in this class keeps the two forms in step.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.WebServices;
using System;
using Xamarin.Forms;
using System.ComponentModel;

namespace com.norvirex.mall.Models
{
    public class OrderProduct : BaseModel, INotifyPropertyChanged
    {
        public Guid Guid { get; set; }


        public string ProductGuid { get; set; }


        public string Attributes { get; set; }
        public string ExtensionAttriutes { get; set; }

        public string ProductName { get; set; }

        public int BuyNumber { get; set; }

        public decimal BuyPrice { get; set; }

        public int IsShipment { get; set; }


        public string OrderInfoGuid { get; set; }

        public string MemLoginID { get; set; }

        public string ShopID { get; set; }
        public string ProductImg { get; set; }
        public string SpecificationName { get; set; }
        public string SpecificationValue { get; set; }
        public decimal ShopPrice { get; set; }


        public string EMSMemony { get; set; }

        /// <summary>
        /// 物流方式
        /// </summary>
        public string PShipmentType { get; set; }

        /// <summary>
        /// 物流编号
        /// </summary>
        public string PShipmentNumber { get; set; }


        public string Time { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// The three state flags are independent booleans, so setting one to true does not clear
        /// the other two.
        /// </summary>
        private bool _InState;
        public bool InState
        {
            get { return _InState; }
            set
            {
                _InState = value;
                // The string passed here must match the property name exactly, or bindings on
                // InState are not refreshed.
                OnPropertyChanged("InState");
            }

        }
        private bool _PoorState;
        public bool PoorState
        {
            get { return _PoorState; }
            set
            {
                _PoorState = value;
                OnPropertyChanged("PoorState");
            }
        }
        private bool _GoodState;
        public bool GoodState
        {
            get { return _GoodState; }
            set
            {
                 _GoodState = value;
                OnPropertyChanged("GoodState"); 
            }

        }

        /// <summary>
        /// CommentCenxt and CommentType are plain properties, so changing them does not update any
        /// binding.
        /// </summary>
        public string CommentCenxt { get; set; }

        public int CommentType { get; set; }


        /// <summary>
        /// Starts as an empty array rather than null, so reading Length before a picture is stored
        /// gives 0. The setter stores whatever it is given, null included, and raises no change
        /// notification.
        /// </summary>
        private byte[] _Img1Byte = new byte[] { };
        public byte[] Img1Byte
        {
            get { return _Img1Byte; }
            set { _Img1Byte = value; }
        }
        private byte[] _Img2Byte = new byte[] { };
        public byte[] Img2Byte
        {
            get { return _Img2Byte; }
            set { _Img2Byte = value; }
        }

        private byte[] _Img3Byte = new byte[] { };
        public byte[] Img3Byte
        {
            get { return _Img3Byte; }
            set { _Img3Byte = value; }
        }


        private byte[] _Img4Byte = new byte[] { };
        public byte[] Img4Byte
        {
            get { return _Img4Byte; }
            set { _Img4Byte = value; }
        }

        private byte[] _Img5Byte = new byte[] { };
        public byte[] Img5Byte
        {
            get { return _Img5Byte; }
            set { _Img5Byte = value; }
        }

        /// <summary>
        /// Null until assigned. Unlike the byte arrays, each of these setters notifies, so a bound
        /// image updates when a new source is set.
        /// </summary>
        private ImageSource _Img1;
        public ImageSource Img1
        {
            get { return _Img1; }
            set
            {
                _Img1 = value;
                OnPropertyChanged("Img1");
            }
        }

        private ImageSource _Img2;
        public ImageSource Img2
        {
            get { return _Img2; }
            set
            {
                _Img2 = value;
                OnPropertyChanged("Img2");
            }
        }

        private ImageSource _Img3;
        public ImageSource Img3
        {
            get { return _Img3; }
            set
            {
                _Img3 = value;
                OnPropertyChanged("Img3");
            }
        }

        private ImageSource _Img4;
        public ImageSource Img4
        {
            get { return _Img4; }
            set
            {
                _Img4 = value;
                OnPropertyChanged("Img4");
            }
        }

        private ImageSource _Img5;
        public ImageSource Img5
        {
            get { return _Img5; }
            set
            {
                _Img5 = value;
                OnPropertyChanged("Img5");
            }
        }
    }
}
