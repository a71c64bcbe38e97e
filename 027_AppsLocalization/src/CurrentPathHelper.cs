using System;
using System.IO;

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

        /// <summary>The program folder without a trailing separator, so callers append "\\Module\\...".</summary>
        public string GetCurrentPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
