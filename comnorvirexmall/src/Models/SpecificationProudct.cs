/*
 * Groups a list of Specification objects under one SpecValueName. The list is null until assigned.
 */
using System.Collections.Generic;
using com.norvirex.mall.WebServices;

namespace com.norvirex.mall.Models
{
    public class SpecificationProudct
    {
        public string SpecValueName { get; set; }
        public List<Specification> Specification { get; set; }
    }
}
