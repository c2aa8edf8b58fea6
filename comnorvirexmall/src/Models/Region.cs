/*
 * Holds a region record that can carry nested Region objects in Rlist, which stays null until
 * assigned. No fields are checked.
 */
using System.Collections.Generic;

namespace com.norvirex.mall.Models
{
    public class Region
    {
        public int ID { get; set; }


        public string Name { get; set; }


        public int OrderID { get; set; }


        public int CategoryLevel { get; set; }

        public int FatherID { get; set; }


        public string IsDeleted { get; set; }


        public string Code { get; set; }

        public List<Region> Rlist { get; set; }
    }
}
