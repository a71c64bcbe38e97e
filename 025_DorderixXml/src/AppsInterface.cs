using System;

// The interfaces the parameter-page nodes of both families implement. The gateway files named
// this namespace GatwWay.Interface; the parameter-tab family names it Apps.Interface.
namespace Apps.Interface
{
    /// <summary>A node that belongs to an outside object (a window, a module).</summary>
    public interface IOwner
    {
        object Owner { get; set; }
    }

    /// <summary>A root that finds its items by name.</summary>
    public interface IItemsRoot
    {
        object GetItemByName(string name);
    }

    /// <summary>A parameter item that a control reads and writes.</summary>
    public interface IParamItem
    {
        string DisplayNameA { get; }

        string Value { get; set; }

        event EventHandler SetValueCompleted;

        int GetParamUnit();

        int SetParamUnit();

        object GetPropertyValueByName(string Name);

        /// <summary>Tells the item's bindings that a property changed.</summary>
        void OnPropertyChanged(string proName);
    }

    /// <summary>An entry that releases what it holds when its row is deleted.</summary>
    public interface IDelete
    {
        void Delete();
    }
}
