/*
 * Creates the operation named by a setter and links the two. The type name is the setter's
 * OperationName prefixed with this class's namespace, so "HiddenOperation" becomes
 * "Apps.XmlParser.ParamTab.HiddenOperation". The instance is built with the setter's TargetName as
 * its only constructor argument and is given the setter as Executor.
 */
using System;
using System.Reflection;
using Apps.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class OperationManager
    {
        public static void CreatInstanceBySetter(Setter setter)
        {
            if (string.IsNullOrEmpty(setter.OperationName))
            {
                return;
            }
            object operation = null;
            string typeName = MethodBase.GetCurrentMethod().DeclaringType.Namespace + "." + setter.OperationName;
            // Names unknown to ActivatorWrap's type table are ignored when IgnoreUnknown is set
            // and raise an exception otherwise.
            if (Dorderix.Util.ActivatorWrap.TypeTable.Contains(typeName))
            {
                operation = Dorderix.Util.ActivatorWrap.CreateInstance(typeName, new object[] { setter.TargetName });
                setter.Operation = operation as IOperation;
                // Executor must be set here, because every operation reads its parent node and
                // target through it.
                setter.Operation.Executor = setter;
            }
            else if (!Dorderix.Util.ActivatorWrap.IgnoreUnknown)
            {
                throw new Exception(typeName + "is unKnown");
            }
        }
    }
}
