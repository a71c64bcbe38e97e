// Plain stand-in for the vision platform's VM.User login manager. The platform's user and
// password store is not here, so nobody is logged in: the user is "other" and not an administrator.
namespace VM.User
{
    public enum AccessUser
    {
        Operator,
        其他,
    }

    public class CodeManager
    {
        public static CodeManager Instance { get; } = new CodeManager();

        public bool IsAdmin
        {
            get { return false; }
        }

        public AccessUser GetLoginUser()
        {
            return AccessUser.其他;
        }
    }
}
