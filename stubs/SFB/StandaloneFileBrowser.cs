// Stand-in for StandaloneFileBrowser's native dialogs: they answer with the paths in the SFB_PATHS environment variable (';'-separated), or with none.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            // This stub drops the extension, unlike the library, which makes it into a single
            // filter for the dialog.
            return OpenFilePanel(title, directory, (ExtensionFilter[])null, multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] paths = (Environment.GetEnvironmentVariable("SFB_PATHS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);
            return multiselect || paths.Length < 2 ? paths : new[] { paths[0] };
        }
    }
}
