/*
 * Serializable enum of five module view kinds, numbered 0 to 4 in order.
 */
using System;

namespace Apps.XmlParser.ParamTab
{
    [Serializable]
    public enum ModuleViewType
    {
        COMMON_MODULE_VIEW,
        USER_ENTRY_VIEW,
        USER_UI_VIEW,
        SHELL_VIEW,
        NO_VIEW
    }
}
