/*
 * Shows XML tip pages in an embedded browser that fills the screen, bringing this screen to the
 * front whenever a tip action arrives. On_Init creates the browser once, and OnResize keeps it
 * fitted to the client rectangle after that. ProcessAction handles actions by name. Two of them
 * load a specific tip page through SetLayout, three only switch the screen, and the backup action
 * opens a file dialog and then raises the user-backup-tips action if the dialog returns OK.
 * SetLayout writes the nine row captions held by a LayoutInfo into the page it has just loaded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_SimpleTips : ScreenBase
    {
        #region Member

        OCBrowser m_ocbSmpleTips;
        #endregion
        #region Constructors

        public Scr_SimpleTips()
        {
            CreateScreen();
            LoadScreen();
        }
        #endregion
        #region Override
        public override void On_Init()
        {

            // When the screen is already loaded, this returns early, so a second browser is never
            // created and added to Controls.
            if (isLoaded)
                return;

            m_ocbSmpleTips = new OBControl.OB_Extension();
            this.Controls.Add(m_ocbSmpleTips);
            m_ocbSmpleTips.HStretch = ReLayout.HStretch;
            m_ocbSmpleTips.VStretch = ReLayout.VStretch;
            m_ocbSmpleTips.Location = ReLayout.Point(0, 0);
            m_ocbSmpleTips.Size = new Size(Width, Height);

            // Changing ClientSize raises a resize when the size actually changes, and OnResize
            // then refits the browser to the client rectangle.
            ClientSize = ReLayout.Size(800, 470);
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            // Null event args are ignored, and no screen switch happens.
            if (e == null)
            {
                return;
            }

            // A fresh LayoutInfo has every row value empty, so SetLayout writes an empty caption
            // to each of the nine row labels after loading the page.
            LayoutInfo m_LayoutArrange = new LayoutInfo();

            switch (e.Action)
            {
                case "DoShowBackupTips":
                    SwitchScreen(this, e.Action);
                    SetLayout(Paths.Res.RePath(@"\Common\AppData\BackupTips.xml"), m_LayoutArrange);
                    break;
                case "DoShowSysFileTips":
                    SwitchScreen(this, e.Action);
                    SetLayout(Paths.Res.RePath(@"\Common\AppData\SysFileTips.xml"), m_LayoutArrange);
                    break;
                // These three actions only bring this screen forward and load no page here.
                case "DoShowUserBackupTips":
                case "DoI_SysFileQueryTips":
                case "DoSelectBootPicture":
                    SwitchScreen(this, e.Action);
                    break;
                case "DoBackSysAndSelectAll":
                    // RaiseBrowserAction is subscribed before the dialog opens, so actions the
                    // dialog raises through its event reach this screen.
                    FileDialogBox.RaiseEvent += new DoBrowserActionEventHandler(RaiseBrowserAction);
                    
                    if (DialogResult.OK == FileDialogBox.ShowBackup(ResMap.Lookup("MMI::Backup::MsgTitle"), MMIApi.GetParamExternalDevice(), "", ""))
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("DoShowUserBackupTips"));//Show  CuztomTips
                        CustomApi.Fbr_FunctionKey.LinkTo("SelectItem_UserBackupCompelete");//fecusLinkTo Btn
                    }
                    else
                    {
                        // Any dialog result other than OK, such as a cancel, moves the
                        // function-key link to "..".
                        CustomApi.Fbr_FunctionKey.LinkTo("..");//fecusLinkTo Btn
                    }
                    break;

            }
        }

        /// <summary>
        /// The page is loaded first, and then each of the nine values is written under the
        /// component property name paired with it in nLayoutArrange.
        /// </summary>
        public void SetLayout(string szFileName, LayoutInfo nLayoutArrange)
        {
            m_ocbSmpleTips.LoadPage(szFileName, true);
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strFirstName] = nLayoutArrange.strFirst;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strSecondName] = nLayoutArrange.strSecond;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strThirdName] = nLayoutArrange.strThird;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strFourthName] = nLayoutArrange.strFourth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strFifthName] = nLayoutArrange.strFifth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strSixthName] = nLayoutArrange.strSixth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strSeventhName] = nLayoutArrange.strSeventh;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strEighthName] = nLayoutArrange.strEighth;
            m_ocbSmpleTips.ComponentProperty[nLayoutArrange.strNinthName] = nLayoutArrange.strNinth;
        }
        
        protected override void OnResize(EventArgs e)
        {
            Rectangle rtRect = GetClientRect();

            // A resize can happen before On_Init has created the browser, for example during
            // construction, so the browser is refitted only once it exists.
            if (m_ocbSmpleTips != null)
            {
                m_ocbSmpleTips.Location = ReLayout.Point(rtRect.X, rtRect.Y);
                m_ocbSmpleTips.Size = ReLayout.Size(rtRect.Width, rtRect.Height);
            }

            base.OnResize(e);
        }

        #region Private Method
        private void CreateScreen()
        {
            ScreenName = "Scr_SimpleTips";
        }

        /// <summary>
        /// If a panel is active, it is hidden, this screen is brought to the front, and ActivePanel
        /// is cleared. DoShow runs in both cases.
        /// </summary>
        private void SwitchScreen(object sender, string szScreenName)
        {
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                setScreenFront((ScreenBase)this);
                ActivePanel = null;
            }

            DoShow(this);
        }
        #endregion
        #endregion
        #region class
        /// <summary>
        /// Pairs nine caption property paths, "Lab_FirstRow.Caption" through
        /// "Lab_NinthRow.Caption", with nine caption values that start empty.
        /// </summary>
        public class LayoutInfo
        {
            public string strFirstName;
            public string strSecondName;
            public string strThirdName;
            public string strFourthName;
            public string strFifthName;
            public string strSixthName;
            public string strSeventhName;
            public string strEighthName;
            public string strNinthName;

            public string strFirst;
            public string strSecond;
            public string strThird;
            public string strFourth;
            public string strFifth;
            public string strSixth;
            public string strSeventh;
            public string strEighth;
            public string strNinth;

            public LayoutInfo()
            {
                strFirstName = "Lab_FirstRow.Caption";
                strSecondName = "Lab_SecondRow.Caption";
                strThirdName = "Lab_ThirdRow.Caption";
                strFourthName = "Lab_FourthRow.Caption";
                strFifthName = "Lab_FifthRow.Caption";
                strSixthName = "Lab_SixthRow.Caption";
                strSeventhName = "Lab_SeventhRow.Caption";
                strEighthName = "Lab_EighthRow.Caption";
                strNinthName = "Lab_NinthRow.Caption";

                strFirst = "";
                strSecond = "";
                strThird = "";
                strFourth = "";
                strFifth = "";
                strSixth = "";
                strSeventh = "";
                strEighth = "";
                strNinth = "";
            }
        }
        #endregion
    }
}
