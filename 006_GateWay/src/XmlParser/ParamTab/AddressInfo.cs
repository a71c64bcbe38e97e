/*
 * Describes either a whole address or one row piece of an address. Pieces share AddressId, and
 * AddressCurrentRow numbers them from 0. AddressDataSet splits and merges pieces by these fields,
 * and the messages go in AddressRecMsg.
 */
using System.Collections.Generic;

namespace GateWay.XmlParser.ParamTab
{
    public class AddressInfo
    {
        public string AddressName { set; get; } //显示的地址名称
        public string AddressToolTips { set; get; } //地址提示信息
        public int AddressNum { set; get; } = -1; //地址长度
        public int AddressIndex { set; get; } //单元格偏置
        public int AddressRow { set; get; } //显示的行数
        public int AddressType { get; set; } = 0;   //地址显示类型
        public int AddressId { set; get; } = -1; //唯一编号
        public int AddressCurrentRow { set; get; } = 0; //地址占用行数里的当前行数
        public int AddressRowSpan { set; get; } = 0; //一个地址显示占用的行数
        public int RegisterAddress { set; get; } = -1;//实际地址
        public List<string> AddressRecMsg { set;get;} = new List<string>(); //地址接收到的信息，行列式显示
    }
}
