/*
 * Builds the list of global tool buttons from the GlobalToolItems.xml resource and relays each
 * item's FunctionExecuteEvent through its own FunctionExecuteEvent. DecorateSource must be read
 * before Init, because Init subscribes only to the items that GetItems stored in objItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Apps.Log;
using Mvvm.Commands;
using GateWay.Localization;

namespace VMControls.Data
{
    public class VmGlobalToolData
    {
        private GlobalToolDataItem toolControlItemData = null;

        private object toolSource;
        public event Action<string> FunctionExecuteEvent = null;
        public object DecorateSource
        {
            get
            {
                return GetItems(ref this.toolSource);
            }
        }
        private object GetItems(ref object source)
        {
            if (source == null)
            {
                this.LoadData();
            }
            if (source == null)
            {
                // Items without group info are left out; the rest are grouped by groupName, the
                // groups ordered by string.Compare of their names, and only items with
                // IsShowExternal are kept.
                var items = this.toolControlItemData.GetAllChildren().OfType<GlobalToolDataItem>().Where(p => p.ToolGroupItemInfo != null).GroupBy(p => p.ToolGroupItemInfo.groupName).ToList();
                items.Sort((p1, p2) => string.Compare(p1.Key, p2.Key));

                var itemsByGroup = items.Select(p => p.ToList()).ToList();
                // Sorts by ascending Priority, but the comparer never returns 0, so items with
                // equal priority have no fixed order.
                itemsByGroup.ForEach(p => p.Sort((p1, p2) => p1.ToolGroupItemInfo.Priority > p2.ToolGroupItemInfo.Priority ? 1 : -1));

                var sortedItems = itemsByGroup.SelectMany(p => p.ToArray()).ToList();
                this.objItems = sortedItems.Where(p => p.IsShowExternal).ToList();

                source = this.objItems;
            }

            return source;
        }


        private void LoadData()
        {
            this.toolControlItemData = new GlobalToolDataItem();
            this.toolControlItemData.LoadXmlExtern(CurrentPathHelper.Instance.GetCurrentPath() + "\\GlobalToolResource\\GlobalToolItems.xml");
        }

        private void P_FunctionExecuteEvent(string obj)
        {
            this.FunctionExecuteEvent?.Invoke(obj);
        }
        List<GlobalToolDataItem> objItems = null;
        public void Init()
        {
            // Unsubscribing first keeps repeated Init calls from attaching the handler twice.
            this.Dispose();
            objItems?.ForEach(p => p.FunctionExecuteEvent += this.P_FunctionExecuteEvent);
        }

        public void Dispose()
        {
            objItems?.ForEach(p => p.FunctionExecuteEvent -= this.P_FunctionExecuteEvent);
        }
    }
    
}
