namespace com.norvirex.mall.Models
{
    /// <summary>
    /// 规格的一个可选值：SpecName 是规格名，SpecValueName 是值
    /// </summary>
    public class Specification
    {
        public string SpecName { get; set; }

        public string SpecValueName { get; set; }
    }
}
