/*
 * Holds a product category record. Only bColor announces changes, through BindableObject's
 * OnPropertyChanged, so a view bound to it recolours when it is set.
 */
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    public class ProductCatagory : BindableObject
    {
        public int ID { get; set; }


        public string Name { get; set; }


        public string Keywords { get; set; }


        public string Description { get; set; }


        public int OrderID { get; set; }


        public int CategoryLevel { get; set; }


        public int FatherID { get; set; }


        public string Code { get; set; }

        public Boolean IsLastLevel { get; set; }
        /// <summary>
        /// Starts as white, and the other properties are plain and do not update bindings when
        /// changed.
        /// </summary>
        private Color _bColor = Color.White;
        public Color bColor
        {
            get
            {
                return _bColor;
            }
            set
            {
                _bColor = value;
                OnPropertyChanged("bColor");
            }
        }
    }
}
