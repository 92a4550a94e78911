using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>
    /// Favourite keys (Scr_MyFavorite, FavorInfo) and the machine maker's additions: DLL actions (DllAction.config,
    /// LDFS) and plug-in screens (Plugin.config).
    /// </summary>
    [TestFixture]
    public class PluginsTest
    {
        private const string MAKER = "/DiskC/OCRes/Common/";

        [Test]
        public void FavoriteKeys_AFunctionChosenForMainF7_IsPutOnTheMainMenu_NotOneTheMenuLacks()
        {
            string list = "/DiskC/StdMMIRes/Common/Favor/Favorite.xml";
            string shipped = File.ReadAllText(list);
            File.WriteAllText(list, shipped.Replace("<btnentry>Machine.AutoCenter", "<btnentry>Machine.NoSuchKey</btnentry><btnentry>Machine.AutoCenter"));
            Backgnd backgnd = new Backgnd();
            try
            {
                MMIConfig.Init();                                   // as Init.MMI_Phase1 at the start
                // FrmBackgnd adds the screen and puts the favourites on the main menu on a new-MMI model with
                // 8 keys; that model comes from the option protection, which stays locked here.
                Scr_MyFavorite favor = backgnd.Add(new Scr_MyFavorite());
                foreach (Keys key in new Keys[] { Keys.F8, Keys.F8, Keys.F8, Keys.F3, Keys.F2 })
                {
                    backgnd.Fenu.SendKeyDown(key);                  // System, Next, Next, Favourites, Main F7
                    backgnd.Fenu.SendKeyUp(key);
                }
                OCBrowser page = Backgnd.Find<OCBrowser>(favor);
                Assert.AreSame(favor, backgnd.Active);
                Assert.AreEqual("7", page.ComponentProperty["lbl_btnIndex.Caption"]);
                Assert.AreEqual(ResMap.Lookup("Browser::FavoriteItem::null"), page.ComponentProperty["lbl_SelItem.Caption"]);
                Assert.AreEqual("Centering", page.ComponentProperty["Machine.AutoCenter.Value"]);
                Assert.AreEqual("About", page.ComponentProperty["SystemNext.DoAbout.Value"]);
                Assert.AreEqual("false", page.ComponentProperty["inp_item[7].visible"]);

                page.SetFocusFirst();                               // "none", then down to the third function
                for (int i = 0; i < 3; i++)
                    Backgnd.Key(page, Keys.Down);
                backgnd.Fenu.SendKeyDown(Keys.F4);                  // Select
                backgnd.Fenu.SendKeyUp(Keys.F4);
                Assert.AreEqual("MDI", page.ComponentProperty["lbl_SelItem.Caption"]);
                StringAssert.Contains("<main-7>Machine.MDI</main-7>", File.ReadAllText("/DiskC/OCRes/Common/MMIConfig_Customer.xml"));

                FavorInfo.ChangeFavorBtn();                         // at the next start
                Assert.AreEqual("DoMDI", backgnd.Fenu.Button["main.MDI"].Action);
                Assert.AreEqual(7, backgnd.Fenu.Button["main.MDI"].Position);
                backgnd.Do("mainF7FavorSet");
                Assert.AreEqual("MDI", page.ComponentProperty["lbl_SelItem.Caption"]);
            }
            finally
            {
                backgnd.Dispose();
                File.WriteAllText(list, shipped);
                File.Delete("/DiskC/OCRes/Common/MMIConfig_Customer.xml");
            }
        }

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
