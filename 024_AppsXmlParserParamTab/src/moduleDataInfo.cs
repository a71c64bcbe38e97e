using System;
using System.Collections.Generic;
using VM.PlatformSDKCS;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    ///     结果值的集合
    /// </summary>
    [Serializable()]
    public class resultInfo
    {
        /// <summary>
        /// Because the class is marked Serializable, every object placed in valueList must itself
        /// be serializable for binary serialization to succeed.
        /// </summary>
        public List<object> valueList = new List<object>();
    }

    /// <summary>
    ///     tab的临时数据
    /// </summary>
    public class moduleDataInfo
    {

        /// <summary>
        /// 关键参数的状态，是否为自主触发
        /// </summary>
        public bool IsSelfExecute { get; set; } = false;

        /// <summary>
        ///     执行结果集合
        /// </summary>
        public VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_MODULE_RESULT_INFO_LIST_EX_Data CurResultList = null;//执行结果

        /// <summary>
        /// 循环计数
        /// </summary>
        public int nCycleCount = 0;
    }
}
