/*
 * Exercises logging in and out, changing and resetting a password, and the maker's user and rights
 * editing, pressing keys through MainWindow and reading back AuthoManager and the users file at
 * Op.AUTHO. Build writes the users file with Op.WriteUsers, loads it with AuthoManager.Init and
 * starts the screens. Close logs out, deletes the file and runs Init again, so no login or
 * password change carries into the next test. Two helpers are shared. Users logs the maker in and
 * opens the multi-user list. SettingPage finds the rights browser on the rights screen.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>Users and rights, through the System menu's Users keys: the log-in popup (Scr_PopupAutho) and the rights screen (Scr_AuthoManager).</summary>
    [TestFixture]
    public class UsersTest
    {
        /// <summary>
        /// This is the same users-file path Op writes, so assertions read the file the screens save
        /// to.
        /// </summary>
        private const string AUTHO = Op.AUTHO;

        [SetUp]
        public void Build()
        {
            Op.WriteUsers();
            // Init comes after WriteUsers so AuthoManager loads the users just written, not what
            // an earlier test left.
            AuthoManager.Init();
            Op.Start();
        }

        [TearDown]
        public void Close()
        {
            // The order is log out, remove the file, then Init, so the next test's Build starts
            // from a logged-out manager.
            AuthoManager.LogOut();
            File.Delete(AUTHO);
            AuthoManager.Init();
        }

        private static OCBrowser LogInPage()
        {
            // The popup is found on the main form and wrapped by Op.Page. The same browser serves
            // the log-in, change and reset forms, so a test keeps using it after later presses.
            return Op.Page(MainWindow.Find<Scr_PopupAutho>(MainWindow.Form));
        }

        [Test]
        public void LogIn_WithTheUsersPassword_AndOut()
        {
            MainWindow.Press("SystemManager", "AuthorityManager", "LogIn");
            OCBrowser page = LogInPage();
            Op.Edit(page, "Inp_UserName", "OP1");
            Op.Edit(page, "Inp_UserPassword", "mk");
            MainWindow.Press("OK");
            Op.WaitMessages(1);
            // A wrong password leaves DEFAULT logged in and the AuthorityLogIn key bar showing, so
            // the retry below edits the same page.
            Assert.AreEqual("DEFAULT", AuthoManager.CurrentUser);
            StringAssert.Contains("Autho::PasswordError", MainWindow.Messages[0]);
            Assert.AreEqual("AuthorityLogIn", MainWindow.Bar.ActiveFenu);

            Op.Edit(page, "Inp_UserPassword", "op");
            MainWindow.Press("OK");
            Assert.AreEqual("OP1", AuthoManager.CurrentUser);
            Assert.AreEqual("Authority", MainWindow.Bar.ActiveFenu);

            MainWindow.Press("LogOut");
            Assert.AreEqual("DEFAULT", AuthoManager.CurrentUser);
        }

        [Test]
        public void ChangePassword_OfTheUserLoggedIn_ButNoResetWithoutTheMakersCode()
        {
            string szMsg = "";
            Assert.IsTrue(AuthoManager.LogIn("OP1", "op", ref szMsg));
            MainWindow.Press("SystemManager", "AuthorityManager", "ChangePassword");
            OCBrowser page = LogInPage();
            Op.Edit(page, "Inp_NowPassword", "op");
            Op.Edit(page, "Inp_NewPassword", "op2");
            // The confirmation differs from the new password, giving Autho::PasswordNotMatch as
            // Messages[0]. Only the second OK, after the confirmation is corrected, changes the
            // password.
            Op.Edit(page, "Inp_ConfirmPassword", "op3");
            MainWindow.Press("OK");
            Op.Edit(page, "Inp_ConfirmPassword", "op2");
            MainWindow.Press("OK");
            Op.WaitMessages(2);
            StringAssert.Contains("Autho::PasswordNotMatch", MainWindow.Messages[0]);
            StringAssert.Contains("Autho::ChangePasswordSuccess", MainWindow.Messages[1]);
            // The users file holds the password as attribute text, so the change is visible in the
            // file once the success message has come.
            StringAssert.Contains("Name=\"OP1\" Password=\"op2\"", File.ReadAllText(AUTHO));

            MainWindow.Home();
            MainWindow.Press("SystemManager", "AuthorityManager", "LogOut", "ResetPassword");
            Op.Edit(page, "Inp_UserName", "OP1");
            // Reset with this code is refused with Autho::ResetPasswordFail, and the password
            // changed above stays op2.
            Op.Edit(page, "Inp_UserPassword", "123456");
            MainWindow.Press("OK");
            Op.WaitMessages(3);
            StringAssert.Contains("Autho::ResetPasswordFail", MainWindow.Messages[2]);
            Assert.AreEqual("op2", AuthoManager.GetUserPassword("OP1"));
            MainWindow.Press("Exit");
            // Exit leaves the reset form and returns to the Authority key bar.
            Assert.AreEqual("Authority", MainWindow.Bar.ActiveFenu);
        }

        /// <summary>The maker logged in, his rights screen's user list.</summary>
        private static void Users()
        {
            string szMsg = "";
            // Logging in through AuthoManager skips the popup; the maker account is what brings up
            // the AuthorityManagerForMaker key bar checked next.
            Assert.IsTrue(AuthoManager.LogIn("M", "mk", ref szMsg));
            MainWindow.Press("SystemManager", "AuthorityManager", "Manager");
            Assert.AreEqual("AuthorityManagerForMaker", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("MultiUser");
        }

        [Test]
        public void CopyAndAddUsers_TheCopyKeepsThePassword_EvenOverTheNameLength()
        {
            Users();
            // Copy makes OP1COPY from the selected OP1, and Back returns to the list.
            MainWindow.Press("Copy", "Back");
            // the copy of the copy is named OP1COPYCOPY, longer than a name may be: made all the same, and
            // its setting is left only once it is renamed
            MainWindow.Key(Keys.Down);
            MainWindow.Press("Copy", "Back");
            Op.WaitMessages(1);
            StringAssert.Contains("Autho::NameLengthIllegal", MainWindow.Messages[0]);
            Assert.AreEqual("SetValue", MainWindow.Bar.ActiveFenu);
            // Renaming to OP1C2 brings the name within length. Back then leaves the setting, and
            // Add appends a user named NEW with an empty password, as the file check shows.
            Op.Edit(SettingPage(), "Inp_UserName", "OP1C2");
            MainWindow.Press("Back", "Add");

            // The list order is the original, then the copies in the order made, then the added
            // user last.
            CollectionAssert.AreEqual(new string[] { "OP1", "OP1COPY", "OP1C2", "NEW" }, AuthoManager.GetEndUserNameList());
            // Both copies carry OP1's password, including the one made under a name that was too
            // long.
            Assert.AreEqual("op", AuthoManager.GetUserPassword("OP1COPY"));
            Assert.AreEqual("op", AuthoManager.GetUserPassword("OP1C2"));
            StringAssert.Contains("Name=\"NEW\" Password=\"\"", File.ReadAllText(AUTHO));
        }

        [Test]
        public void RenameAndDeleteAUser_NotToAReservedName()
        {
            Users();
            MainWindow.Press("Edit");
            OCBrowser setting = SettingPage();
            // Three edits produce a single message, NameLengthIllegal, and the list ends holding
            // OPER, so U is the refused name.
            Op.Edit(setting, "Inp_UserName", "U");
            Op.Edit(setting, "Inp_UserName", "OPER");
            Op.Edit(setting, "Inp_UserPassword", "pw");
            Op.WaitMessages(1);
            StringAssert.Contains("Autho::NameLengthIllegal", MainWindow.Messages[0]);
            CollectionAssert.AreEqual(new string[] { "OPER" }, AuthoManager.GetEndUserNameList());
            Assert.AreEqual("pw", AuthoManager.GetUserPassword("OPER"));

            // The answer is queued before Delete so the confirmation it opens is answered OK.
            MainWindow.Answers.Enqueue("OK");
            MainWindow.Press("Back", "Delete");
            Op.WaitMessages(2);
            CollectionAssert.IsEmpty(AuthoManager.GetEndUserNameList());
            // Checking the file as well as the list shows the deletion was saved.
            StringAssert.DoesNotContain("OPER", File.ReadAllText(AUTHO));
        }

        [Test]
        public void CloseARightOfNobodyLoggedIn_ThenItsEditIsRefused()
        {
            string szMsg = "";
            Assert.IsTrue(AuthoManager.LogIn("M", "mk", ref szMsg));
            MainWindow.Press("SystemManager", "AuthorityManager", "Manager", "DefaultRights");
            OCBrowser setting = SettingPage();
            // The row reached with Down is the one read back below as AuthoGrid.Inp_ItemValue[2].
            MainWindow.Key(setting, Keys.Down);
            MainWindow.Press("Close");
            Assert.AreEqual("AuthoValueClose", setting.ComponentProperty["AuthoGrid.Inp_ItemValue[2].Value"]);
            MainWindow.Press("Back");
            // With the maker logged out, nobody is logged in, which is the case whose right was
            // just closed.
            AuthoManager.LogOut();

            MainWindow.Home();
            MainWindow.Press("Parameter", "SystemSet");
            OCBrowser page = Op.Page();
            string szYear = page.ComponentProperty["Inp_DateSetYear.Value"];
            Op.Edit(page, "Inp_DateSetYear", "2031");
            // The year keeps the value read before the edit and the input line is empty, so the
            // edit was refused rather than left pending.
            Assert.AreEqual(szYear, page.ComponentProperty["Inp_DateSetYear.Value"]);
            Assert.AreEqual("", MainWindow.InputLine);
        }

        /// <summary>The rights page of the screen (its second browser; the first lists the names).</summary>
        private static OCBrowser SettingPage()
        {
            // Returns the first child browser whose PageName is AuthoSetting, and null when the
            // rights screen has none.
            foreach (Control c in MainWindow.Find<Scr_AuthoManager>(MainWindow.Form).Controls)
                if (c is OCBrowser && ((OCBrowser)c).PageName == "AuthoSetting")
                    return (OCBrowser)c;
            return null;
        }
    }
}
