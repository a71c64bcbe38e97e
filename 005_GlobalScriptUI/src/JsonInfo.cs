/*
 * One message: a Head followed by a Body.
 */
namespace GlobalScriptUI
{
    public struct JsonInfo
    {
        public Head head;
        public Body body;
    }
}
