/*
 * Declares an empty public class that has no members.
 */
namespace GateWayServer
{
    public class GatewaySdkAPI
    {

    }
}
