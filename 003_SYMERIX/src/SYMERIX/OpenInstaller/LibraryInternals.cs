// The installer's classes built in the library (Calleno.MMICommon) are internal; the installer
// itself and its tests use them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("OpenInstaller")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Calleno.Tests")]
