/*
 * Tree node linked to its parent, with an output flag and a nullable (three-state) check flag.
 */
using Apps.Interface;

namespace Apps.XmlParser.ParamTab
{
    public interface IOutputTree : IPropertyChanged
    {
        bool OutputEnabled { get; set; }
        bool? CheckEnabled { get; set; }

        IOutputTree ParentTree { get; set; }
        void OnPropertyChangedParentTree(string name);
    }
}
