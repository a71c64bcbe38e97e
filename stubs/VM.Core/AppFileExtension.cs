// Stand-in for the vision platform's VM.Core.AppFileExtension: the extension of its files, without the dot.
namespace VM.Core
{
    public static class AppFileExtension
    {
        /// <summary>A solution file (the supervisor opens the same *.sol files).</summary>
        public const string Solution = "sol";
    }
}
