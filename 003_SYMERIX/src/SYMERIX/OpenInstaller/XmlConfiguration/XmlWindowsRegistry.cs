/*
 * Holds a WindowsRegistry configuration element, collecting each RegValue child as an XmlRegValue
 * in document order and handing any other child to XmlObject.
 */
using System;
using System.Collections;

using System.Xml;

namespace SYMERIX.OpenInstaller.XmlConfiguration
{
    internal class XmlWindowsRegistry : XmlObject
    {

        public const string TAG_WINDOWSREGISTRY = @"WindowsRegistry";
        
        private ArrayList _RegValues;


        public XmlWindowsRegistry()
        {
            _RegValues = new ArrayList();
        }


        protected override void DeserializeChildren( XmlTextReader xmltr )
        {
            // Only children named exactly "RegValue" are collected; all others go to the base
            // handler.
            if (xmltr.Name.CompareTo("RegValue") == 0)
            {
                XmlRegValue regvalue = new XmlRegValue();
                if (regvalue != null)
                {
                    regvalue.Deserialize(xmltr);
                    _RegValues.Add(regvalue);
                }
            }
            else
            {
                base.DeserializeChildren(xmltr);
            }
        }

        public XmlObject[] GetContent(EXmlWindowsRegistryContent type)
        {
            switch (type)
            {
                case EXmlWindowsRegistryContent.RegValue:
                    // Returns a new array of the collected values, empty when there were none. Any
                    // other content type falls through and returns null.
                    return (XmlObject[])_RegValues.ToArray(typeof(XmlRegValue));
                default:
                    break;
            }

            return null;
        }

    }
}
