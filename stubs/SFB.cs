// Stand-in for the standalone file browser plug-in (SFB), which cannot be had here: a file dialog
// that prints its title and reads the chosen path as one line of standard input. An empty line or
// the end of input is a cancelled dialog.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
        }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            Console.WriteLine(title);
            string path = Console.ReadLine();
            return string.IsNullOrEmpty(path) ? new string[0] : new[] { path };
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            Console.WriteLine(title + " (" + defaultName + ")");
            return Console.ReadLine() ?? "";
        }
    }
}
