// The installer's namespaces that its files and the MMI's files import; nothing in them is used
// by name, so each holds only an empty marker.
namespace SYMERIX.OpenInstaller.Utility
{
    internal class NamespaceMarker { }
}

namespace SYMERIX.OpenInstaller.Utility.Plugin
{
    internal class NamespaceMarker { }
}

namespace SYMERIX.OpenInstaller.Utility.Logging
{
    internal class NamespaceMarker { }
}

namespace SYMERIX.OpenInstaller.Utils
{
    internal class NamespaceMarker { }
}

namespace SYMERIX.OpenInstaller.Exceptions
{
    internal class NamespaceMarker { }
}

namespace SYMERIX.OpenInstaller.Analyzer
{
    internal class NamespaceMarker { }
}
