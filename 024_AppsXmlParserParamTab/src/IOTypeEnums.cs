namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Type names (upper case) of the dynamic IOs that are single values.
    /// </summary>
    public enum LeafIOTypeEnum
    {
        INT, FLOAT, STRING
    }

    /// <summary>
    /// Type names (upper case) of the dynamic IOs that are built from a Combination (CombinRoot).
    /// </summary>
    public enum CombinationIOTypeEnum
    {
        IMAGE, PIXELIMAGE, ROIBOX, ROIANNULUS, ANNULUS, FIXTURE
    }
}
