using Apps.XmlParser.ParamTab;

namespace Apps.XmlParser
{
    /// <summary>
    /// 触发器Setter的操作管理类
    /// </summary>
    public class OperationManager
    {
        /// <summary>
        /// A setter with no OperationName, or a name the registry cannot create, keeps Operation
        /// null. Setter.Operate then only writes the target property.
        /// </summary>
        public static void CreatInstanceBySetter(Setter setter)
        {
            if (!string.IsNullOrEmpty(setter.OperationName))
            {
                IOperation operation = OperationRegistry.CreateInstanceByName(setter.OperationName);
                if (operation != null)
                {
                    // Linked both ways so the operation can read the setter's target and
                    // parameters.
                    operation.SetterInfo = setter;
                    setter.Operation = operation;
                }
            }
        }
    }
}
