// Stand-in for the vision platform's VMControls.Interface.SubscribeParam: the subscription of a module parameter (ISubParam).
namespace VMControls.Interface
{
    public class SubscribeParam : ISubParam
    {
        public string Type { get; set; }

        public string CurValue { get; set; }

        public string ParamName { get; set; }
    }
}
