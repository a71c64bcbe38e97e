using Apps.XmlParser.ParamTab;

namespace Apps.XmlParser
{
    /// <summary>
    /// 触发器Setter的操作管理类
    /// </summary>
    public class OperationManager
    {
        /// <summary>
        /// Hands on to the ParamTab OperationManager, which Setter uses: a setter with no
        /// OperationName, or a name no operation type has, keeps Operation null.
        /// </summary>
        public static void CreatInstanceBySetter(Setter setter)
        {
            ParamTab.OperationManager.CreatInstanceBySetter(setter);
        }
    }
}
