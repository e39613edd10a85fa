// Stand-in for Windows Script Host's shortcuts (IWshRuntimeLibrary, a COM library that only
// Windows has). A shortcut is a small text file of "Name=value" lines at its path.
using System.Collections.Generic;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        int WindowStyle { set; }
        string Description { set; }
        string WorkingDirectory { set; }
        string IconLocation { set; }
        void Save();
    }

    public class WshShellClass : WshShell
    {
        /// <summary>
        /// The shortcut at that path, with the properties of an existing file read back.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        internal WshShortcut(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                        _properties[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
        }

        public string TargetPath
        {
            get
            {
                string target;
                return _properties.TryGetValue("TargetPath", out target) ? target : "";
            }
            set { _properties["TargetPath"] = value; }
        }

        public int WindowStyle
        {
            set { _properties["WindowStyle"] = value.ToString(); }
        }

        public string Description
        {
            set { _properties["Description"] = value; }
        }

        public string WorkingDirectory
        {
            set { _properties["WorkingDirectory"] = value; }
        }

        public string IconLocation
        {
            set { _properties["IconLocation"] = value; }
        }

        /// <summary>
        /// Writes plain Name=value text lines, unlike Windows Script Host, which saves a binary
        /// shell link file.
        /// </summary>
        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> property in _properties)
                lines.Add(property.Key + "=" + property.Value);
            File.WriteAllLines(_path, lines);
        }
    }
}
