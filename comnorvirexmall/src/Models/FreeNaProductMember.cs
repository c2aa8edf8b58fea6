using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A member who joined through the free-take share: IsUser "0" still waits, any other value
    /// has helped.
    /// </summary>
    public class FreeNaProductMember
    {
        public string MemLoginID { get; set; }

        public DateTime DownLoadDate { get; set; }

        public string IsUser { get; set; }

        public string TimeString { get; set; }

        public string UserType { get; set; }

        public Color color { get; set; }
    }
}
