/*
 * Holds a shop's profile: contact and address details, introduction, banner, counters and rating
 * figures. No logic lives here. Counters such as ClickCount, ShopReputation and CollectCount are
 * nullable, so an absent value differs from 0. The plain int counts further down default to 0
 * instead.
 */
using System;
using com.norvirex.mall.WebServices;

namespace com.norvirex.mall.Models
{
    public class ShopInfo
    {

        public Guid Guid { get; set; }


        public string Name { get; set; }


        public string ShopName { get; set; }


        public int? ShopID { get; set; }


        public string ShopUrl { get; set; }


        public string SalesRange { get; set; }


        public string Email { get; set; }


        public string Tel { get; set; }


        public string Phone { get; set; }


        public string Address { get; set; }


        public string AddressCode { get; set; }


        public string AddressValue { get; set; }

        public string CompanyIntroduce { get; set; }

        public string MainGoods { get; set; }

        public string Banner { get; set; }


        public DateTime ApplyTime { get; set; }


        public string MemLoginID { get; set; }

        public int? ClickCount { get; set; }

        public int? ShopReputation { get; set; }

        public int? CollectCount { get; set; }

        public string Pic { get; set; }

        /// <summary>
        /// 好评率
        /// </summary>
        public double HaoPingLV { get; set; }
        /// <summary>
        /// The nullable int scores and the double SpeedBL, AttitudeBL and CharacterBL values are
        /// separate properties. Nothing in this class computes one set from the other.
        /// </summary>
        public int? ShopSpeed { get; set; }
        public int? ShopAttitude { get; set; }
        public int? ShopCharacter { get; set; }
        public double SpeedBL { get; set; }
        public double AttitudeBL { get; set; }
        public double CharacterBL { get; set; }


        /// <summary>
        /// Coordinates are stored as strings and are not parsed or range-checked here.
        /// </summary>
        public string Longitude { get; set; }


        public string Latitude { get; set; }


        public int NewGoodCount { get; set; }


        public int jingpingCount { get; set; }


        public int AllGoodCount { get; set; }

        public int IsClose { get; set; }
    }
}
