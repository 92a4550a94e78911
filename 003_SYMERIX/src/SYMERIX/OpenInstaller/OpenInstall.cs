/*
 * Describes installer packages and their versions. PackageInfo checks that a package file exists
 * and that the CRC-32 of its contents matches the hexadecimal value in its name,
 * package_<crc>.zip. It then extracts the embedded XML configuration to the packer's temp folder
 * and copies name, version, platform, CPU and model from its Install section. VersionNumber parses
 * a four-part version, optionally prefixed by a type and an underscore, converts it to and from a
 * packed integer and orders versions part by part. The two exception types mark a signature
 * mismatch and a package whose configuration could not be read.
 */
using System;
using System.IO;
using System.Text;

using System.Net.Sockets;
using System.Windows.Forms;

using SYMERIX.OpenInstaller;

using SYMERIX.OpenInstaller.XmlConfiguration;
using SYMERIX.OpenInstaller.Packing;
using SYMERIX.OpenInstaller.Utility;
using SYMERIX.OpenInstaller.Exceptions;
using A = SYMERIX.OpenInstaller.Analyzer;

namespace SYMERIX.OpenInstaller
{
    /// <summary>
    /// Thrown by PackageInfo when the file's CRC-32 does not equal the value encoded in its name.
    /// </summary>
    public class PackageCrc32Exception : Exception
    {
    }

    /// <summary>
    /// Thrown by PackageInfo when no configuration could be extracted and parsed from the package.
    /// </summary>
    public class PackageException : Exception
    {
    }

    public class VersionNumber : IComparable<VersionNumber>, IEquatable<VersionNumber>
    {
        public readonly string Type;
        /// <summary>
        /// Holds four parts; any part not supplied or not parsed stays 0.
        /// </summary>
        private readonly UInt16[] _Version = new UInt16[4];

        public VersionNumber(string versionName)
        {
            // "Beta_1.2.3" gives Type "Beta" and parts 1, 2, 3, 0. Without an underscore, Type is
            // null and the whole text is parsed. Only the first two underscore-separated pieces
            // are used.
            string[] part = versionName.Split('_');
            if (part.Length >= 2)
            {
                Type = part[0];
                versionName = part[1];
            }
            else
                Type = null;

            // A part that is non-numeric or outside the UInt16 range becomes 0, and parts beyond
            // the fourth are ignored.
            part = versionName.Split('.');
            for (int i = 0; i < Math.Min(part.Length, 4); i++)
                try { _Version[i] = Convert.ToUInt16(part[i]); }
                catch { _Version[i] = 0; }
        }

        public VersionNumber(int versionName)
        {
            Type = null;
            // The last part takes two decimal digits, the middle two take three each and the first
            // takes the rest, so 102003004 becomes 1.20.30.4.
            _Version[3] = (UInt16)(versionName % 100);
            versionName /= 100;
            _Version[2] = (UInt16)(versionName % 1000);
            versionName /= 1000;
            _Version[1] = (UInt16)(versionName % 1000);
            _Version[0] = (UInt16)(versionName / 1000);
        }

        public static explicit operator VersionNumber(string versionName)
        {
            return new VersionNumber(versionName);
        }

        public static explicit operator VersionNumber(int versionName)
        {
            return new VersionNumber(versionName);
        }

        public static explicit operator int(VersionNumber versionNumber)
        {
            return (((int)versionNumber._Version[0] * 1000 + (int)versionNumber._Version[1]) * 1000 +
                 (int)versionNumber._Version[2]) * 100 + (int)versionNumber._Version[3];
        }

        public int this[int index]
        {
            // Valid indexes are 0 to 3; any other index throws IndexOutOfRangeException.
            get { return _Version[index]; }
        }

        public static bool operator <(VersionNumber versionNumber1, VersionNumber versionNumber2)
        {
            // Compares from the most significant part and stops at the first difference. Equal
            // versions return false, and Type is ignored.
            for (int i = 0; i < 4; i++)
            {
                if (versionNumber1._Version[i] < versionNumber2._Version[i])
                    return true;
                if (versionNumber1._Version[i] > versionNumber2._Version[i])
                    return false;
            }

            return false;
        }

        public static bool operator >(VersionNumber versionNumber1, VersionNumber versionNumber2)
        {
            for (int i = 0; i < 4; i++)
            {
                if (versionNumber1._Version[i] > versionNumber2._Version[i])
                    return true;
                if (versionNumber1._Version[i] < versionNumber2._Version[i])
                    return false;
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", _Version[0], _Version[1], _Version[2], _Version[3]);
        }

        #region IComparable<VersionNumber> Members

        /// <summary>
        /// Uses the same part-by-part ordering as the operators, returning the sign of the first
        /// differing part, or 0.
        /// </summary>
        public int CompareTo(VersionNumber other)
        {
            for (int i = 0; i < 4; i++)
                if (_Version[i] != other._Version[i])
                    return _Version[i].CompareTo(other._Version[i]);
            return 0;
        }

        #endregion

        #region IEquatable<VersionNumber> Members

        public bool Equals(VersionNumber other)
        {
            if (this._Version[0] != other._Version[0])
                return false;
            if (this._Version[1] != other._Version[1])
                return false;
            if (this._Version[2] != other._Version[2])
                return false;
            return true;
        }

        #endregion
    }

    public class PackageInfo
    {
        /// <summary>
        /// The name of the configuration entry inside the package, also used as the name of the
        /// extracted temp file.
        /// </summary>
        internal const string CONFIG_FILE = @"OpenInstallerConfigurationFile.xml";

        private const string NAME_PATTERN_HEAD = @"package_";
        private const string NAME_PATTERN_EXTENSION = @"zip";

        private string _filename;
        private string _version;

        private string _platform;       //平台
        private string _cpu;            //CPU

        private string _name;

        private string _verTag;
        private string _model;
        private XmlOpenInstaller _xmlconfig;

        /// <summary>
        /// The checks run in order (existence, CRC, configuration), and each failure throws. If the
        /// configuration has no Install section, name and version stay empty while platform and CPU
        /// stay null.
        /// </summary>
        public PackageInfo(string filename)
        {
            _filename = filename;
            _name = "";
            _version = "";
            _xmlconfig = null;
            _verTag = "";
            _model = "";

            if (!File.Exists(_filename))
                throw new FileNotFoundException();

            if (!CheckCrc32Signature(filename))
                throw new PackageCrc32Exception();


            _xmlconfig = GetXmlConfiguration(filename);
            if (_xmlconfig == null)
                throw new PackageException();


            if (_xmlconfig.Install != null)
            {
                _name = _xmlconfig.Install.Name;
                _version = _xmlconfig.Install.Version;
                _platform = _xmlconfig.Install.Platform;
                _cpu = _xmlconfig.Install.CPU;
                _model = _xmlconfig.Install.Model;
            }
        }

        // Add for CheckCrc32Signature
        public PackageInfo(string filename, bool bCheckCRC)
        {
            _filename = filename;
            _name = "";
            _version = "";
            _xmlconfig = null;
            _model = "";

            if (!File.Exists(_filename))
                throw new FileNotFoundException();

            // When bCheckCRC is false, a file whose name does not carry a matching signature is
            // still accepted. _verTag is never set here and stays null.
            if (bCheckCRC)
            {
                if (!CheckCrc32Signature(filename))
                    throw new PackageCrc32Exception();
            }


            _xmlconfig = GetXmlConfiguration(filename);
            if (_xmlconfig == null)
                throw new PackageException();

            if (_xmlconfig.Install != null)
            {
                _name = _xmlconfig.Install.Name;
                _version = _xmlconfig.Install.Version;
                _platform = _xmlconfig.Install.Platform;
                _cpu = _xmlconfig.Install.CPU;
                _model = _xmlconfig.Install.Model;
            }
        }

        internal static string SetCrc32Signature(string filename)
        {
            // If the file is missing, the input is returned unchanged and nothing is renamed.
            if (!File.Exists(filename))
                return filename;

            long crc32 = FileCrc32.GetFileCrc32(filename);
            StringBuilder sb = new StringBuilder();

            sb.Append(NAME_PATTERN_HEAD);
            // Lowercase hexadecimal without leading zeros, which GetCrc32Signature parses back.
            sb.Append(Convert.ToString(crc32, 16));
            sb.Append(".");
            sb.Append(NAME_PATTERN_EXTENSION);

            // Renames the file to package_<hex>.zip next to the original; the caller receives only
            // the new file name, not its path.
            File.Move(filename, filename.Replace(Path.GetFileName(filename), sb.ToString()));

            return sb.ToString();
        }

        public static long GetCrc32Signature(string filename)
        {
            long nCrc32 = 0;

            try
            {
                // Lowercases the name, drops the extension and the "package_" prefix, and reads
                // the rest as hexadecimal: package_1A2B.zip gives 0x1a2b. Any name that does not
                // parse gives 0.
                nCrc32 = Convert.ToInt64(Path.GetFileNameWithoutExtension(filename.ToLower()).Replace(PackageInfo.NAME_PATTERN_HEAD, ""), 16);
            }
            catch { }
            return nCrc32;
        }

        public static bool CheckCrc32Signature(string filename)
        {
            // Reads the whole file to compute its CRC, and matches only when that CRC equals the
            // value decoded from the name.
            return FileCrc32.GetFileCrc32(filename) == PackageInfo.GetCrc32Signature(filename);
        }


        #region Property

        internal XmlOpenInstaller XmlConfiguration
        {
            get { return _xmlconfig; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Version
        {
            get { return _version; }
        }

        public VersionNumber VersionNumber
        {
            // A new VersionNumber is parsed from the version string on every access.
            get { return new VersionNumber(_version); }
        }

        public string Platform
        {
            get { return _platform; }
        }

        public string CPU
        {
            get { return _cpu; }
        }

        public string FileName
        {
            get { return _filename; }
        }

        public string Model
        {
            get { return _model; }
        }

        #endregion



        #region Private


        private XmlOpenInstaller GetXmlConfiguration(string package)
        {
            // Every package is extracted to this same temp path. If no file exists there after
            // unpacking, null is returned, and the constructors turn that into PackageException.
            string tempFilePath = Packer.TempFolder + @"\" + PackageInfo.CONFIG_FILE;

            Packer packer = new Packer();
            packer.Unpacking(package, PackageInfo.CONFIG_FILE, tempFilePath);
            if (File.Exists(tempFilePath))
            {
                InstallConfigParser confParser = new InstallConfigParser();
                return confParser.Parse(tempFilePath);
            }

            return null;
        }
        #endregion
    }
}
