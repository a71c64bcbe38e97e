namespace Apps.XmlParser
{
    /// <summary>
    /// The output a filter is bound to, with the index text of the binding.
    /// </summary>
    public class IndexFilter
    {
        public IndexFilter(string index, Filter filter)
        {
            Index = index;
            Filter = filter;
        }

        public string Index { get; }
        public Filter Filter { get; }
    }
}
