namespace Apps.Data
{
    /// <summary>The state of a parameter item or a device: one member per meaning.</summary>
    public enum ItemState
    {
        None,
        Normal,
        Warning,
        Error,
    }
}
