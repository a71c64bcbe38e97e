using System;

namespace GateWay.Localization
{
    /// <summary>The folder the program runs from, where its data files lie.</summary>
    public class CurrentPathHelper
    {
        static readonly CurrentPathHelper instance = new CurrentPathHelper();

        public static CurrentPathHelper Instance
        {
            get { return instance; }
        }

        CurrentPathHelper() { }

        /// <summary>
        /// The program folder as BaseDirectory gives it, trailing separator kept: most callers
        /// append a name directly (@"GlobalScript\..."); those that add "\\Module..." get a
        /// doubled separator, which Windows reads as one.
        /// </summary>
        public string GetCurrentPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
