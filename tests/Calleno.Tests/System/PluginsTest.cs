using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>The machine maker's additions: DLL actions (DllAction.config, LDFS) and plug-in screens (Plugin.config).</summary>
    [TestFixture]
    public class PluginsTest
    {
        private const string MAKER = "/DiskC/OCRes/Common/";

        [Test]
        public void DllAction_RunsTheMakersMethodsOnTheActiveScreen_APrintOfTheScreen_NotOneTheDllLacks()
        {
            Directory.CreateDirectory(MAKER + "DllAction/Config");
            Directory.CreateDirectory(MAKER + "DllAction/Dll");
            File.Copy(typeof(PluginsTest).Assembly.Location, MAKER + "DllAction/Dll/Maint.dll", true);
            File.WriteAllText(MAKER + "DllAction/Config/DllAction.config", "<Config><DllActionDecl>"
                + "<DllAction><ID>Oil</ID><FileName>Maint.dll</FileName><NameSpace>Calleno.Tests.CncMonSystem</NameSpace>"
                + "<ClassName>MakerActions</ClassName><ProcName>Lubricate</ProcName></DllAction>"
                + "<DllAction><ID>Snap</ID><FileName>Maint.dll</FileName><NameSpace>Calleno.Tests.CncMonSystem</NameSpace>"
                + "<ClassName>MakerActions</ClassName><ProcName>Snap</ProcName></DllAction>"
                + "<DllAction><ID>Wipe</ID><FileName>Maint.dll</FileName><NameSpace>Calleno.Tests.CncMonSystem</NameSpace>"
                + "<ClassName>MakerActions</ClassName><ProcName>NoSuchMethod</ProcName></DllAction>"
                + "</DllActionDecl></Config>");
            Backgnd backgnd = new Backgnd();
            try
            {
                Scr_About about = backgnd.Add(new Scr_About());
                backgnd.Do("DoAbout");
                MakerActions.Screens.Clear();

                backgnd.Do("DLL_Oil");
                CollectionAssert.AreEqual(new object[] { about }, MakerActions.Screens);

                backgnd.Do("DLL_Snap");
                Assert.IsNotNull(MakerActions.Shot);
                using (System.Drawing.Image shot = System.Drawing.Image.FromFile(MakerActions.Shot.Replace('\\', '/')))
                    Assert.AreEqual(Screen.PrimaryScreen.Bounds.Width, shot.Width);
                StringAssert.StartsWith(@"\DiskC\OpenCNC\User\PtrScr", MakerActions.Shot);

                Dialogs.Answer(DialogResult.OK);
                backgnd.Do("DLL_Wipe");
                StringAssert.Contains("Dll Load Error", Dialogs.Seen[0]);
                Assert.AreEqual(2, MakerActions.Screens.Count);
            }
            finally
            {
                backgnd.Dispose();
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
                + "<Plugin Name=\"Lube\" Type=\"Calleno.Tests.CncMonSystem.MakerActions\" File=\"Maint.dll\" Description=\"lubrication\" />"
                + "</Plugins></Config>");
            Backgnd backgnd = new Backgnd();
            try
            {
                backgnd.Manager.PluginLoad(backgnd.Form);
                Assert.IsFalse(backgnd.Manager.PluginExits("Lube"));
                Dialogs.Answer(DialogResult.OK);
                backgnd.Do("CUSTOMPLUGIN_Lube");
                StringAssert.Contains("plugin.config", Dialogs.Seen[0]);
            }
            finally
            {
                backgnd.Dispose();
                Directory.Delete(MAKER + "Plugin", true);
            }
        }
    }

    /// <summary>The machine maker's DLL: the methods its actions name.</summary>
    public class MakerActions
    {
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
            Shot = new PrintScreen().DoPrintScreen();
        }
    }
}
