using System;

namespace SYMERIX.OpenInstaller.Packing
{
    /// <summary>
    /// The file that is being packed or unpacked, with its uncompressed size in bytes.
    /// </summary>
    public class FileEventArgs : EventArgs
    {
        private string _fileName;
        private long _fileSize;

        public FileEventArgs(string fileName, long fileSize)
        {
            _fileName = fileName;
            _fileSize = fileSize;
        }

        public string FileName
        {
            get { return _fileName; }
        }

        public long FileSize
        {
            get { return _fileSize; }
        }
    }
}
