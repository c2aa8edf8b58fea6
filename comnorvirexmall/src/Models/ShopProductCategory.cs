/*
 * Holds a shop's product category record. FatherID and CategoryLevel are plain ints, and IsShow is
 * an int rather than a bool. None of them is validated here.
 */
namespace com.norvirex.mall.Models
{
    public class ShopProductCategory
    {

        public int ID { get; set; }


        public string Name { get; set; }


        public string Keywords { get; set; }


        public string Description { get; set; }


        public int OrderID { get; set; }


        public int IsShow { get; set; }


        public int CategoryLevel { get; set; }


        public int FatherID { get; set; }


        public string Family { get; set; }


        public string Code { get; set; }


        public string MemLoginID { get; set; }
    }
}
