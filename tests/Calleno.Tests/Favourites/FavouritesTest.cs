using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Favourites
{
    /// <summary>
    /// The controller that has favourites (Scr_MyFavorite, main F6..F8): a new-MMI model (a mill, 6A, as its
    /// maker programs it) with eight function keys and the System key on (parameter 3223), laid before CncMon
    /// first reads the machine; the window closed at the end.
    /// </summary>
    [SetUpFixture]
    public class NewMMIMachine
    {
        [OneTimeSetUp]
        public void Program()
        {
            Cnc.Simulate.ProgramMachine("Mill", "6A");
            Cnc.Param[3205] = 1;
            Cnc.Param[3223] = 1;
        }

        [OneTimeTearDown]
        public void Close()
        {
            MainWindow.Close();
        }
    }

    [TestFixture]
    public class FavouritesTest
    {
        [Test]
        public void AFunctionChosenForMainF6_IsOnTheMainMenuAtTheNextStart_AndItsKeyOpensItsScreen()
        {
            string list = "/DiskC/StdMMIRes/Common/Favor/Favorite.xml";     // with a function the menus lack, which is not offered
            File.WriteAllText(list, File.ReadAllText(list).Replace("<btnentry>Machine.MDI", "<btnentry>Machine.NoSuchKey</btnentry><btnentry>Machine.MDI"));
            MainWindow.Start();
            MainWindow.Press("SystemManager", "Favorite", "MainF6");
            Assert.IsInstanceOf<Scr_MyFavorite>(MainWindow.Active);
            OCBrowser page = MainWindow.Find<OCBrowser>(MainWindow.Active);
            for (int i = 0; i < 6; i++)                          // the cursor from "none" down the list to its last: About
                MainWindow.Key(Keys.Down);
            Assert.AreEqual("SystemNext.DoAbout", page.FocusName);
            MainWindow.Press("Select");

            MainWindow.Close();                                  // CncMon started again
            MainWindow.Start();
            Assert.AreEqual(6, MainWindow.Bar.Button["main.DoAbout"].Position);
            MainWindow.Key(Keys.F6);
            Assert.IsInstanceOf<Scr_About>(MainWindow.Active);
            Assert.AreEqual("About", MainWindow.Bar.ActiveFenu);
        }
    }
}
