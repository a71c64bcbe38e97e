/*
 * Read-only ButtonSelecter SubData, settable IsSubA and ComType, plus SetInit.
 */
namespace Apps.XmlParser.ParamTab
{
    public interface ISubInfo
    {
        bool IsSubA { get; set; }

        ButtonSelecter SubData { get; }

        string ComType { get; set; }

        void SetInit();
    }
}
