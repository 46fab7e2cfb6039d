// Stand-in for the Windows Script Host's shell object (IWshRuntimeLibrary), compiled off Windows:
// WshShell.CreateShortcut gives a shortcut whose Save writes its fields as text to its path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string fullName;
            public string TargetPath { get; set; } = "";
            public string Description { get; set; } = "";
            public string WorkingDirectory { get; set; } = "";
            public string Arguments { get; set; } = "";
            public string IconLocation { get; set; } = "";

            public WshShortcut(string pathLink)
            {
                fullName = pathLink;
            }

            /// <summary>
            /// The Windows Script Host saves a binary shell link for a .lnk path, which Windows
            /// opens as a shortcut; this writes only text lines.
            /// </summary>
            public void Save()
            {
                File.WriteAllLines(fullName, new[] {
                    "TargetPath=" + TargetPath,
                    "Description=" + Description,
                    "WorkingDirectory=" + WorkingDirectory,
                    "Arguments=" + Arguments,
                    "IconLocation=" + IconLocation });
            }
        }
    }
}
