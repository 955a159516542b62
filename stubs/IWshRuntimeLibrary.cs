// A stand-in for IWshRuntimeLibrary, the interop of the Windows Script Host Object Model (a COM
// library that no package registry serves). Builds that cannot import the type library compile this
// instead. It holds only what AppController.CreateStartupShortcut calls, and Save writes a small
// text file with the shortcut's values, one "key=value" a line, in place of a Windows .lnk file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string path)
        {
            return new WshShortcut(path);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string path;

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }

        public WshShortcut(string path)
        {
            this.path = path;
        }

        public void Save()
        {
            File.WriteAllLines(path, new[] { "Description=" + Description, "TargetPath=" + TargetPath, "Arguments=" + Arguments });
        }
    }
}
