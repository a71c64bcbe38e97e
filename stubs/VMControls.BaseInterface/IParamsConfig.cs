// Stand-in for the vision platform's VMControls.BaseInterface.IParamsConfig: a module's parameters, as text and as bytes, and the file of its parameter tabs.
namespace VMControls.BaseInterface
{
    public interface IParamsConfig : IUserStringData, IUserBytesData
    {
        string XmlPath { get; }

        /// <summary>A parameter's value as text (the bytes through IUserBytesData).</summary>
        new string this[string key] { get; set; }
    }
}
