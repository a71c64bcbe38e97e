// Stand-in for the vision platform's VMControls.Interface.Ioc: the host's services by type. No host registers any here.
namespace VMControls.Interface
{
    public static class Ioc
    {
        public static T Get<T>() where T : class
        {
            return null;
        }
    }
}
