/*
 * These tests exercise the machine maker's additions under /DiskC/OCRes/Common: DLL actions and
 * plug-in screens. They copy this test assembly in as the maker's DLL, so the MakerActions class
 * below is the code the actions call. MakerKeys writes an About menu file with the maker's keys
 * and adds it to the bar once per process. Each test deletes its own config and DLL folder in
 * finally. Manager reads the main form's private screen manager, so plug-ins can be loaded on
 * demand.
 */
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>
    /// The machine maker's additions: DLL actions (DllAction.config, LDFS) and plug-in screens (Plugin.config).
    /// </summary>
    [TestFixture]
    public class PluginsTest
    {
        private const string MAKER = "/DiskC/OCRes/Common/";

        [SetUp]
        public void Home()
        {
            Op.Start();
        }

        /// <summary>The controller's screen manager (FrmBackgnd's own).</summary>
        private static ScreenManager Manager
        {
            // The screen manager is read by reflection from the main form's private field.
            get { return (ScreenManager)typeof(global::CncMon.FrmBackgnd).GetField("m_screenManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainWindow.Form); }
        }

        /// <summary>The maker's keys on the About menu, added as the start adds the maker's menu files (FrmBackgnd.Attach_and_Modify_Fbr).</summary>
        private static void MakerKeys(string szButtons)
        {
            string szFile = MAKER + "CustomFenu/AttachFenu/Maint.xml";
            Directory.CreateDirectory(Path.GetDirectoryName(szFile));
            File.WriteAllText(szFile, "<CncFenu><fenu name=\"About\">" + szButtons + "</fenu></CncFenu>");
            // A position of 0 means the Oil key is not on the bar yet, so the menu file is added
            // only once. Later calls just rewrite the file.
            if (MainWindow.Bar.Button["About.Oil"].Position == 0)
                MainWindow.Bar.addExtendFenu(Paths.Res.Maker.Common + @"\CustomFenu\AttachFenu\Maint.xml", false);
        }

        /// <summary>
        /// Three DLL_ keys and one CUSTOMPLUGIN_ key. The word after the prefix matches an action's
        /// ID or a plug-in's Name in the configs.
        /// </summary>
        private const string KEYS = "<button name=\"Oil\"><position>1</position><title>Oil</title><action>DLL_Oil</action><link></link></button>"
            + "<button name=\"Snap\"><position>2</position><title>Snap</title><action>DLL_Snap</action><link></link></button>"
            + "<button name=\"Wipe\"><position>3</position><title>Wipe</title><action>DLL_Wipe</action><link></link></button>"
            + "<button name=\"Lube\"><position>4</position><title>Lube</title><action>CUSTOMPLUGIN_Lube</action><link></link></button>";

        [Test]
        public void DllAction_RunsTheMakersMethodsOnTheActiveScreen_APrintOfTheScreen_NotOneTheDllLacks()
        {
            Directory.CreateDirectory(MAKER + "DllAction/Config");
            Directory.CreateDirectory(MAKER + "DllAction/Dll");
            // The test assembly itself becomes Maint.dll, overwriting any copy left by an earlier
            // run.
            File.Copy(typeof(PluginsTest).Assembly.Location, MAKER + "DllAction/Dll/Maint.dll", true);
            // Wipe names a method that MakerActions does not have.
            File.WriteAllText(MAKER + "DllAction/Config/DllAction.config", "<Config><DllActionDecl>"
                + "<DllAction><ID>Oil</ID><FileName>Maint.dll</FileName><NameSpace>Calleno.Tests.SystemJobs</NameSpace>"
                + "<ClassName>MakerActions</ClassName><ProcName>Lubricate</ProcName></DllAction>"
                + "<DllAction><ID>Snap</ID><FileName>Maint.dll</FileName><NameSpace>Calleno.Tests.SystemJobs</NameSpace>"
                + "<ClassName>MakerActions</ClassName><ProcName>Snap</ProcName></DllAction>"
                + "<DllAction><ID>Wipe</ID><FileName>Maint.dll</FileName><NameSpace>Calleno.Tests.SystemJobs</NameSpace>"
                + "<ClassName>MakerActions</ClassName><ProcName>NoSuchMethod</ProcName></DllAction>"
                + "</DllActionDecl></Config>");
            MakerKeys(KEYS);
            try
            {
                MainWindow.Press("SystemManager", "DoAbout");
                // Screens is static, so it is cleared before the presses; anything left in it
                // would break the exact comparison.
                MakerActions.Screens.Clear();
                MainWindow.Press("Oil");
                CollectionAssert.AreEqual(new object[] { MainWindow.Active }, MakerActions.Screens);

                MainWindow.Press("Snap");
                Assert.IsNotNull(MakerActions.Shot);
                // The returned path uses backslashes, which are swapped for slashes so the file
                // opens here. The picture is as wide as the primary screen.
                using (System.Drawing.Image shot = System.Drawing.Image.FromFile(MakerActions.Shot.Replace('\\', '/')))
                    Assert.AreEqual(Screen.PrimaryScreen.Bounds.Width, shot.Width);
                StringAssert.StartsWith(@"\DiskC\OpenCNC\User\PtrScr", MakerActions.Shot);

                MainWindow.Press("Wipe");
                Op.WaitMessages(1);
                StringAssert.Contains("Dll Load Error", MainWindow.Messages[0]);
                // Wipe only reports a load error and records no screen, so the count stays at 2.
                Assert.AreEqual(2, MakerActions.Screens.Count);
            }
            finally
            {
                Directory.Delete(MAKER + "DllAction", true);
            }
        }

        [Test]
        public void Plugin_IsNotLoadedWhileItsOptionIsLocked()
        {
            Directory.CreateDirectory(MAKER + "Plugin/Config");
            Directory.CreateDirectory(MAKER + "Plugin/Dll");
            File.Copy(typeof(PluginsTest).Assembly.Location, MAKER + "Plugin/Dll/Maint.dll", true);
            File.WriteAllText(MAKER + "Plugin/Config/Plugin.config", "<Config><Plugins>"
                + "<Plugin Name=\"Lube\" Type=\"Calleno.Tests.SystemJobs.MakerActions\" File=\"Maint.dll\" Description=\"lubrication\" />"
                + "</Plugins></Config>");
            MakerKeys(KEYS);
            try
            {
                // PluginLoad is called directly. Lube is not registered after it, and its key
                // gives a message naming plugin.config.
                Manager.PluginLoad(MainWindow.Form);               // as the start loads them
                Assert.IsFalse(Manager.PluginExits("Lube"));
                MainWindow.Press("SystemManager", "DoAbout", "Lube");
                Op.WaitMessages(1);
                StringAssert.Contains("plugin.config", MainWindow.Messages[0]);
            }
            finally
            {
                Directory.Delete(MAKER + "Plugin", true);
            }
        }
    }

    /// <summary>The machine maker's DLL: the methods its actions name.</summary>
    public class MakerActions
    {
        /// <summary>
        /// The list is static, so the test can read what the actions recorded without a reference
        /// to the object they run on.
        /// </summary>
        public static readonly System.Collections.Generic.List<object> Screens = new System.Collections.Generic.List<object>();

        public static string Shot;

        public void Lubricate(DllActionParameter parameter)
        {
            Screens.Add(parameter.Screen);
        }

        /// <summary>A picture of the screen (PrintScreen), kept in the controller's folder of them.</summary>
        public void Snap(DllActionParameter parameter)
        {
            Screens.Add(parameter.Screen);
            // Shot keeps the path that DoPrintScreen returns.
            Shot = new PrintScreen().DoPrintScreen();
        }
    }
}
