/*
 * Holds the two sections read from the configuration's root element. For each child element the
 * reader stands on, DeserializeChildren sends Install and WindowsRegistry to their own Deserialize
 * and passes any other name to the base class.
 */
using System;
using System.Xml;

namespace SYMERIX.OpenInstaller.XmlConfiguration
{
    /// <summary>
    /// The root element OpenInstaller of OpenInstallerConfigurationFile.xml: one Install part and
    /// one WindowsRegistry part; other children are skipped.
    /// </summary>
    internal class XmlOpenInstaller : XmlObject
    {
        public const string TAG_OPENINSTALLER = @"OpenInstaller";

        private XmlInstall _install;
        private XmlWindowsRegistry _windowsRegistry;

        public XmlOpenInstaller()
        {
            // Install stays null unless the file has an Install element, so code reading Install
            // must check for null. WindowsRegistry is created here, so it is never null.
            _install = null;
            _windowsRegistry = new XmlWindowsRegistry();
        }

        public XmlInstall Install
        {
            get
            {
                return _install;
            }
        }

        public XmlWindowsRegistry WindowsRegistry
        {
            get
            {
                return _windowsRegistry;
            }
        }

        protected override void DeserializeChildren(XmlTextReader xmltr)
        {
            switch (xmltr.Name)
            {
                case XmlInstall.TAG_INSTALL:
                    // A second Install element replaces the first with a fresh object, while every
                    // WindowsRegistry element is read into the same object.
                    _install = new XmlInstall();
                    _install.Deserialize(xmltr);
                    break;
                case XmlWindowsRegistry.TAG_WINDOWSREGISTRY:
                    _windowsRegistry.Deserialize(xmltr);
                    break;
                default:
                    base.DeserializeChildren(xmltr);
                    break;
            }
        }
    }
}
