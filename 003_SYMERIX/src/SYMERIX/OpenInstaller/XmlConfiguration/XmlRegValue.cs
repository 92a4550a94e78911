/*
 * Reads one registry action from an element's attributes. Each attribute's name and text reaches
 * DeserializeAttributes, which stores the ones it knows and then hands every attribute to the base
 * class. The getters expose the stored result.
 */
using System;

namespace SYMERIX.OpenInstaller.XmlConfiguration
{
    /// <summary>
    /// One RegValue element of WindowsRegistry: what to do (action) with which value (key, subkey,
    /// name) and, for SetValue, its type and text. A DelKey entry carries no name, type or value.
    /// </summary>
    internal class XmlRegValue : XmlObject
    {
        public const string TAG_REGVALUE = @"RegValue";
        private const string ATTR_ACTION = @"action";
        private const string ATTR_KEY = @"key";
        private const string ATTR_SUBKEY = @"subkey";
        private const string ATTR_NAME = @"name";
        private const string ATTR_TYPE = @"type";
        private const string ATTR_VALUE = @"value";

        private ERegValueAction _action;
        private ERegRootKeys _key;
        private string _subKey;
        private string _name;
        private ERegValueType _type;
        private string _value;

        /// <summary>
        /// These are the defaults for absent attributes: SetValue under HKEY_LOCAL_MACHINE as a
        /// String. SubKey, Name and Value stay null when their attributes are missing.
        /// </summary>
        public XmlRegValue()
        {
            _action = ERegValueAction.SetValue;
            _key = ERegRootKeys.HKEY_LOCAL_MACHINE;
            _type = ERegValueType.String;
        }

        public ERegValueAction Action
        {
            get { return _action; }
        }

        public ERegRootKeys Key
        {
            get { return _key; }
        }

        public string SubKey
        {
            get { return _subKey; }
        }

        public string Name
        {
            get { return _name; }
        }

        public ERegValueType Type
        {
            get { return _type; }
        }

        public string Value
        {
            get { return _value; }
        }

        protected override void DeserializeAttributes(string name, string text)
        {
            switch (name)
            {
                case ATTR_ACTION:
                    // Enum.IsDefined with a string matches member names exactly, case included, so
                    // misspelt, differently cased or numeric text leaves the default in place
                    // without failing. For example, key="hklm" keeps HKEY_LOCAL_MACHINE.
                    if (Enum.IsDefined(typeof(ERegValueAction), text))
                        _action = (ERegValueAction)EnumEx.Parse(typeof(ERegValueAction), text);
                    break;
                case ATTR_KEY:
                    if (Enum.IsDefined(typeof(ERegRootKeys), text))
                        _key = (ERegRootKeys)EnumEx.Parse(typeof(ERegRootKeys), text);
                    break;
                case ATTR_SUBKEY:
                    // Subkey, name and value texts are kept as given, with no trimming or checks,
                    // so an empty attribute gives an empty string rather than null.
                    _subKey = text;
                    break;
                case ATTR_NAME:
                    _name = text;
                    break;
                case ATTR_TYPE:
                    if (Enum.IsDefined(typeof(ERegValueType), text))
                        _type = (ERegValueType)EnumEx.Parse(typeof(ERegValueType), text);
                    break;
                case ATTR_VALUE:
                    _value = text;
                    break;
            }

            // This is reached for every attribute, including those handled above, so the base
            // class sees them all.
            base.DeserializeAttributes(name, text);
        }
    }
}
