using System;

namespace SYMERIX.OpenInstaller
{
    /// <summary> The name and version of the package that was loaded. </summary>
    public class LoadPackageCompletedEventArgs : EventArgs
    {
        private string _name;
        private string _version;

        public LoadPackageCompletedEventArgs(string name, string version)
        {
            _name = name;
            _version = version;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Version
        {
            get { return _version; }
        }
    }

    /// <summary> The installation progress in percent, 0 to 100. </summary>
    public class ProgressChangedEventArgs : EventArgs
    {
        private int _progress;

        public ProgressChangedEventArgs(int progress)
        {
            _progress = progress;
        }

        public int Progress
        {
            get { return _progress; }
        }
    }
}
