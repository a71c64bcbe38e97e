/*
 * Gathers fixed integer values as public constants on one class: two name buffer lengths, an IO
 * count limit and a set of device type codes. It holds no state and has no methods, so callers
 * read the values directly.
 */
namespace Apps.XmlParser.ParamTab
{
    public class LightSourceHelper
    {
        /// <summary>
        /// 产品名最大长度
        /// </summary>
        public const int BRAND_NAME_LEN = 256;
        /// <summary>
        /// Both name lengths are 256.
        /// </summary>
        public const int DEVICE_NAME_LEN = 256;
        /// <summary>
        /// Upper bound of 20 on the number of device IO entries.
        /// </summary>
        public const int DEVICE_IO_MAX_NUMBER = 20;

        /// <summary>
        /// 全部设备类型宏定义
        /// </summary>
        public const int TYPE_NONE = 0;
        /// <summary>
        /// Each type code in this class differs from every other one, so a plain equality test
        /// picks out a single type; TYPE_NONE is the only zero code.
        /// </summary>
        public const int TYPE_LIGHT_CONTROLLER = 0x00001004;

        /// <summary>
        /// 频闪光源
        /// </summary>
        public const int TYPE_VB2200 = 0x00440101;
        public const int TYPE_VB2230 = 0x00440102;

        /// <summary>
        /// 同轴光源
        /// </summary>
        public const int TYPE_VC4000 = 0x00880204;
        public const int TYPE_VC3000_LIGHT = 0x00000204;
        public const int TYPE_VC3000_IO = 0x00880000;
        public const int TYPE_GPIO = 0x00380000;

        /// <summary>
        /// 多通道光源
        /// </summary>
        public const int TYPE_SVC2500 = 0x00881304;
        public const int TYPE_VC2000 = 0x01880204;
        public const int TYPE_MV_LEVD_200 = 0x00001006;
        public const int TYPE_VC3000H = 0x00FF0204;
        public const int TYPE_LE200 = 0x01441304;
        public const int TYPE_VC5000 = 0x02CF0208;
    }
}
