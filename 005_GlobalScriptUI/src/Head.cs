/*
 * Header of a JsonInfo message: command, message type, per-run sequence id and error result.
 */
namespace GlobalScriptUI
{
    public struct Head
    {
        //命令码
        public int command;
        //命令码描述
        public string description;
        //消息类型
        public string type;
        //每次执行Shell传入唯一的关联值
        public int seqId;
        //错误码
        public int errorCode;
        //错误码描述
        public string errorDesc;
    }
}
