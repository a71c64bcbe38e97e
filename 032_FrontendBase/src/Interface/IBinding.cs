namespace Frontend.Base.Interface
{
    /// <summary>Something that binds to a data source: a screen control or a table column.</summary>
    public interface IBinding
    {
        /// <summary>The value type it takes ("int", "float", "string", ...); "readonly" offers no editor.</summary>
        string ValueType { get; set; }
    }
}
