/*
 * Reads a BatchFile configuration element and adds an execute attribute that chooses when the
 * batch runs; every attribute is still passed on to XmlFile.
 */
using System;
using System.Reflection;

namespace SYMERIX.OpenInstaller.XmlConfiguration
{
    internal class XmlBatchFile : XmlFile
    {
        public const string TAG_BATCHFILE = @"BatchFile";

        private const string ATTR_EXECUTE = @"execute";


        private EBatchExecuteTime _execute;

        

        /////////////////////////////////////////////////

        public XmlBatchFile()
        {
            // Execute stays None when the attribute is absent or names no member.
            this._execute = EBatchExecuteTime.None;
        }


        public EBatchExecuteTime Execute
        {
            get
            {
                return _execute;
            }
        }


        protected override void DeserializeAttributes(string name, string text)
        {
            // Enum.IsDefined accepts only an exact member name here, so EnumEx.Parse finds a field
            // and the cast never sees null.
            if (name.Equals(XmlBatchFile.ATTR_EXECUTE) && Enum.IsDefined(typeof(EBatchExecuteTime), text))
            {
                _execute = (EBatchExecuteTime)EnumEx.Parse(typeof(EBatchExecuteTime), text);
            }

            // The base class sees every attribute, execute included.
            base.DeserializeAttributes(name, text);
        }
    }
}
