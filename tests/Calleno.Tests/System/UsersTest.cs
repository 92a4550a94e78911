using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>Users and rights: the log-in popup (Scr_PopupAutho) and the rights screen (Scr_AuthoManager).</summary>
    [TestFixture]
    public class UsersTest
    {
        private const string AUTHO = "/DiskC/OpenCNC/Data/Autho.xml";
        private Backgnd m_Backgnd;

        [SetUp]
        public void Build()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AUTHO));
            // the maker M (password "mk"), the machine's administrator U, nobody logged in (DEFAULT), one
            // end user OP1 (password "op"); DEFAULT may not edit the rights
            File.WriteAllText(AUTHO, "<Autho>"
                + "<Action Name=\"EditAuthority\" Index=\"1\" Children=\"\"/>"
                + "<Action Name=\"EditSystemSet\" Index=\"2\" Children=\"\"/>"
                + "<Action Name=\"EditNetworkSet\" Index=\"3\" Children=\"\"/>"
                + "<User Group=\"Calleno\" Name=\"CALLENO\" Password=\"\"/>"
                + "<User Group=\"Maker\" Name=\"M\" Password=\"mk\"/>"
                + "<User Group=\"Admin\" Name=\"U\" Password=\"\"/>"
                + "<User Group=\"Default\" Name=\"DEFAULT\" Password=\"\"><Right Action=\"EditAuthority\" Value=\"false\"/></User>"
                + "<User Group=\"EndUser\" Name=\"OP1\" Password=\"op\"><Right Action=\"EditAuthority\" Value=\"false\"/></User>"
                + "</Autho>");
            AuthoManager.Init();
            m_Backgnd = new Backgnd();
        }

        [TearDown]
        public void Close()
        {
            m_Backgnd.Dispose();
            File.Delete(AUTHO);
            AuthoManager.Init();
        }

        private OCBrowser LogInPage(Scr_PopupAutho popup)
        {
            return Backgnd.Find<OCBrowser>(popup);
        }

        [Test]
        public void LogIn_WithTheUsersPassword_AndOut()
        {
            Scr_PopupAutho popup = m_Backgnd.AddPopup(new Scr_PopupAutho(), 340, 190);
            m_Backgnd.Do("ShowLogIn");
            OCBrowser page = LogInPage(popup);

            m_Backgnd.Edit(page, "Inp_UserName", "OP1");
            m_Backgnd.Edit(page, "Inp_UserPassword", "mk");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoLogIn");
            Assert.AreEqual("DEFAULT", AuthoManager.CurrentUser);
            StringAssert.Contains("Autho::PasswordError", Dialogs.Seen[0]);

            m_Backgnd.Edit(page, "Inp_UserPassword", "op");
            m_Backgnd.Do("DoLogIn");
            Assert.AreEqual("OP1", AuthoManager.CurrentUser);

            m_Backgnd.Do("DoLogOut");
            Assert.AreEqual("DEFAULT", AuthoManager.CurrentUser);
        }

        [Test]
        public void ChangePassword_OfTheUserLoggedIn_ButNoResetWithoutTheMakersCode()
        {
            string szMsg = "";
            Assert.IsTrue(AuthoManager.LogIn("OP1", "op", ref szMsg));
            Scr_PopupAutho popup = m_Backgnd.AddPopup(new Scr_PopupAutho(), 340, 230);
            m_Backgnd.Do("ShowChangePassword");
            OCBrowser page = LogInPage(popup);

            m_Backgnd.Edit(page, "Inp_NowPassword", "op");
            m_Backgnd.Edit(page, "Inp_NewPassword", "op2");
            m_Backgnd.Edit(page, "Inp_ConfirmPassword", "op3");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoChangePassword");
            m_Backgnd.Edit(page, "Inp_ConfirmPassword", "op2");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoChangePassword");

            StringAssert.Contains("Autho::PasswordNotMatch", Dialogs.Seen[0]);
            StringAssert.Contains("Autho::ChangePasswordSuccess", Dialogs.Seen[1]);
            StringAssert.Contains("Name=\"OP1\" Password=\"op2\"", File.ReadAllText(AUTHO));

            m_Backgnd.Do("DoExitChangePassword");
            m_Backgnd.Do("DoLogOut;ShowResetPassword");
            m_Backgnd.Edit(page, "Inp_UserName", "OP1");
            m_Backgnd.Edit(page, "Inp_UserPassword", "123456");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoResetPassword");

            StringAssert.Contains("Autho::ResetPasswordFail", Dialogs.Seen[2]);
            Assert.AreEqual("op2", AuthoManager.GetUserPassword("OP1"));
        }

        private Scr_AuthoManager Rights()
        {
            string szMsg = "";
            Assert.IsTrue(AuthoManager.LogIn("M", "mk", ref szMsg));
            Scr_AuthoManager screen = m_Backgnd.Add(new Scr_AuthoManager());
            m_Backgnd.AddPopup(new Scr_PopupAutho(), 340, 190);
            m_Backgnd.Do("ShowAuthorityManager");
            return screen;
        }

        [Test]
        public void CopyAndAddUsers_TheCopyKeepsThePassword()
        {
            Rights();
            m_Backgnd.Do("ShowMultiUserRights");

            m_Backgnd.Do("DoCopyUser");
            m_Backgnd.Do("DoExitAuthoritySetting");
            m_Backgnd.Do("DoAddUser");

            CollectionAssert.AreEqual(new string[] { "OP1", "OP1COPY", "NEW" }, AuthoManager.GetEndUserNameList());
            Assert.AreEqual("op", AuthoManager.GetUserPassword("OP1COPY"));
            StringAssert.Contains("Name=\"NEW\" Password=\"\"", File.ReadAllText(AUTHO));
        }

        [Test]
        public void RenameAndDeleteAUser_NotToAReservedName()
        {
            Scr_AuthoManager screen = Rights();
            m_Backgnd.Do("ShowMultiUserRights");
            OCBrowser setting = SettingPage(screen);

            m_Backgnd.Do("DoEditUser");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Edit(setting, "Inp_UserName", "U");
            m_Backgnd.Edit(setting, "Inp_UserName", "OPER");
            m_Backgnd.Edit(setting, "Inp_UserPassword", "pw");

            StringAssert.Contains("Autho::NameLengthIllegal", Dialogs.Seen[0]);
            CollectionAssert.AreEqual(new string[] { "OPER" }, AuthoManager.GetEndUserNameList());
            Assert.AreEqual("pw", AuthoManager.GetUserPassword("OPER"));

            m_Backgnd.Do("DoExitAuthoritySetting");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoDeleteUser");

            CollectionAssert.IsEmpty(AuthoManager.GetEndUserNameList());
            StringAssert.DoesNotContain("OPER", File.ReadAllText(AUTHO));
        }

        [Test]
        public void CloseARightOfNobodyLoggedIn_ThenItsEditIsRefused()
        {
            Scr_AuthoManager screen = Rights();
            m_Backgnd.Do("ShowDefaultRights");
            OCBrowser setting = SettingPage(screen);
            Backgnd.Key(setting, Keys.Down);
            m_Backgnd.Do("DoClose");
            Assert.AreEqual("AuthoValueClose", setting.ComponentProperty["AuthoGrid.Inp_ItemValue[2].Value"]);
            m_Backgnd.Do("DoExitAuthoritySetting;DoLogOut");

            Scr_SystemSet set = m_Backgnd.Add(new Scr_SystemSet());
            m_Backgnd.Do("DoSystemSet");
            OCBrowser page = Backgnd.Find<OCBrowser>(set);
            string szYear = page.ComponentProperty["Inp_DateSetYear.Value"];
            m_Backgnd.Edit(page, "Inp_DateSetYear", "2031");

            Assert.AreEqual(szYear, page.ComponentProperty["Inp_DateSetYear.Value"]);
            Assert.AreEqual("", m_Backgnd.Page.ComponentProperty["Inl_Inputbox.Value"]);
            Assert.AreNotEqual(2031, LocalYear());
        }

        /// <summary>The rights page of the screen (its second browser; the first lists the names).</summary>
        private static OCBrowser SettingPage(Scr_AuthoManager screen)
        {
            foreach (Control c in screen.Controls)
                if (c is OCBrowser && ((OCBrowser)c).PageName == "AuthoSetting")
                    return (OCBrowser)c;
            return null;
        }

        private static int LocalYear()
        {
            Calleno.MMICommon.WinApiStruct.SystemTime st = new Calleno.MMICommon.WinApiStruct.SystemTime();
            WinApi.GetLocalTime(ref st);
            return st.wYear;
        }
    }
}
