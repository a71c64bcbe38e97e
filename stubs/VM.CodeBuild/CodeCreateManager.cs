// Plain stand-in for the vision platform's VM.CodeBuild.CodeCreateManager, which fills the
// platform's project templates with the designer's exported code and builds them. The templates
// and the build tools come with the platform, so here no code builder is installed: the texts are
// kept, creating the project throws to say so and no build succeeds.
using System;
using System.Collections.Generic;

namespace VM.CodeBuild
{
    public class CodeCreateManager : IDisposable
    {
        private readonly Dictionary<string, string> fileStrings = new Dictionary<string, string>();
        private readonly List<string> contents = new List<string>();

        /// <summary>The file name of the exported program's icon.</summary>
        public string IcoName { get; set; }

        /// <summary>Adds a file (such as the icon) to the exported project.</summary>
        public void AddContentInfo(string fileName)
        {
            contents.Add(fileName);
        }

        /// <summary>Sets the text that replaces ${key} in the project templates.</summary>
        public void AddFileStringParser(string key, string value)
        {
            fileStrings[key] = value;
        }

        /// <summary>Adds a window of the exported project: its name, its XAML template key and its code.</summary>
        public void AddOtherWindowCode(string windowName, string xamlKey, string code)
        {
            fileStrings[windowName] = code;
        }

        public bool CreateVsSolution(string solutionPath, string solutionName, string projectName, bool isWinForm)
        {
            throw new InvalidOperationException("No code builder is installed: the project templates and build tools come with the vision platform.");
        }

        public bool CompileCode(string solutionFile)
        {
            return false;
        }

        public void Dispose()
        {
            fileStrings.Clear();
            contents.Clear();
        }
    }
}
