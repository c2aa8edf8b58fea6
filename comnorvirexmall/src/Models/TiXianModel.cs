/*
 * Holds a WithdrawPrice amount with bank and owner details. It carries both a string State and an
 * int Status, and nothing here relates the two.
 */
using System;

namespace com.norvirex.mall.Models
{
    public class TiXianModel
    {
        public string State { get; set; }

        public decimal WithdrawPrice { get; set; }

        public DateTime CreateTime { get; set; }

        public string BankName { get; set; }

        public string BankNumber { get; set; }

        public string OwnerName { get; set; }

        public int Status { get; set; }
    }
}
