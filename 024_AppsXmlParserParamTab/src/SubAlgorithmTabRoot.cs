namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// The parameter tabs of one added sub-module, inside the module's own tab root (Root).
    /// </summary>
    public class SubAlgorithmTabRoot : AlgorithmTabRoot
    {
        public string HashCode { get; set; }

        public AlgorithmTabRoot Root { get; set; }

        /// <summary>
        /// Every item stores its value under its name followed by "_" and the hash code, so copies
        /// of one template keep apart; items are still found by their template names.
        /// </summary>
        public void ChangeItemNames(string hashCode)
        {
            foreach (NameValueItem item in GetAllItems())
            {
                item.ComTailName = "_" + hashCode;
            }
        }
    }
}
