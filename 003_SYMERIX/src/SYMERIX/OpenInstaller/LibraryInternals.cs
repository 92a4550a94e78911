// The installer's classes built in the library (Calleno.MMICommon) are internal; the installer
// itself, SA (SystemAgent, which built its own copies of the library classes) and the tests use them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("OpenInstaller")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SA")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Calleno.Tests")]
