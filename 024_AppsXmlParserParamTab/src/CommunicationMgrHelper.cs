using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dorderix.Util;
using GateWayServer;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// The gateway's devices, their addresses, its send events and their input parameters, as
    /// EnumEntry lists (Value is the id, DisplayName the name), read from the gateway SDK (001).
    /// A failing or missing SDK gives empty lists.
    /// </summary>
    public static class CommunicationMgrHelper
    {
        /// <summary>The devices; ReservedProperty is each one's MODULE_DEVICE_TYPE.</summary>
        public static IList GetAllCommunicationDevices()
        {
            var list = new ObservableCollection<object>();
            GatewaySdkDefine.GW_PF_MODULE_INFO[] modules = null;
            if (Succeeded(() => GatewaySdkManager.Instance.GetAllModules(ref modules)) && modules != null)
            {
                foreach (var module in modules)
                {
                    list.Add(NewEntry(module.nModuleID, StringUtil.UTF8GetString(module.pModuleDisplayName), module.eDeviceType));
                }
            }
            return list;
        }

        /// <summary>The device itself (first entry, Value -1) followed by its addresses.</summary>
        public static IList GetAllAddresses(int moduleId)
        {
            var list = new ObservableCollection<object> { NewEntry(-1, null, null) };
            GatewaySdkDefine.ADDRESS_INFO[] addresses = null;
            if (Succeeded(() => GatewaySdkManager.Instance.GetAllAddressInfo(moduleId, ref addresses)) && addresses != null)
            {
                foreach (var address in addresses)
                {
                    list.Add(NewEntry(address.nAddressId, StringUtil.UTF8GetString(address.byDisplayName), null));
                }
            }
            return list;
        }

        public static IList GetAllSendEvents()
        {
            var list = new ObservableCollection<object>();
            var eventIds = new GatewaySdkDefine.EVENT_ID();
            int type = (int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_SENDEVENT;
            var events = new Dictionary<int, Dictionary<string, string>>();
            if (Succeeded(() => GatewaySdkManager.Instance.GetEventId(type, ref eventIds)))
            {
                Succeeded(() => GatewaySdkManager.Instance.GetEventParamType(eventIds, type, ref events));
            }
            foreach (var pair in events)
            {
                string name;
                pair.Value.TryGetValue("EventName", out name);
                list.Add(NewEntry(pair.Key, name, null));
            }
            return list;
        }

        /// <summary>The input fields of a send event, by their index.</summary>
        public static IList GetAllSendEventParams(int eventId)
        {
            var list = new ObservableCollection<object>();
            string separator = null;
            GatewaySdkDefine.SEND_EVENT_INPUT_RULE[] rules = null;
            if (Succeeded(() => GatewaySdkManager.Instance.GW_GetSendEventInputRule(eventId, ref separator, ref rules)) && rules != null)
            {
                for (int i = 0; i < rules.Length; i++)
                {
                    list.Add(NewEntry(i, StringUtil.UTF8GetString(rules[i].strParamName), null));
                }
            }
            return list;
        }

        /// <summary>The SDK call returned success; without the SDK's libraries it did not.</summary>
        private static bool Succeeded(System.Func<int> call)
        {
            try
            {
                return call() == GatewaySdkManager.GW_PF_SUCCESS;
            }
            catch (System.DllNotFoundException)
            {
                return false;
            }
        }

        private static EnumEntry NewEntry(int value, string name, object reserved)
        {
            return new EnumEntry { Value = value, Name = name, DisplayName = name, ReservedProperty = reserved };
        }
    }
}
