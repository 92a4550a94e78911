/*
 * Starts the installer: an OpenInstaller handles the command-line arguments, and only when
 * ProcessOption accepts them does the FrmProgress window run, keeping Main busy until it closes.
 */
using System;
using System.Windows.Forms;

namespace SYMERIX.OpenInstaller
{
    /// <summary>
    /// OpenInstaller.exe: "Package" [AutoRunApplication [CommandLine]] [/p App [Args]]...
    /// </summary>
    static class Program
    {
        [MTAThread]
        static void Main(string[] args)
        {
            OpenInstaller installer = new OpenInstaller();
            if (!installer.ProcessOption(args))
                return;

            Application.Run(new FrmProgress(installer));
        }
    }
}
