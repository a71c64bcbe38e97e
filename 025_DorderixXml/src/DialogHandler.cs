namespace Apps.BaseData
{
    /// <summary>
    /// Opens a dialog on a data source and gives its result (true: confirmed, false or null: not).
    /// </summary>
    public delegate bool? DialogHandler(object dataSource);
}
