// Stand-in for the vision platform's VM.Core.eProsessModule: IDs of the platform's own modules.
namespace VM.Core
{
    public enum eProsessModule
    {
        /// <summary>The global variable module.</summary>
        EProsessModuleArch = 13000
    }
}
