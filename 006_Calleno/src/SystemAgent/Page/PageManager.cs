/*
 * Hosts every SystemAgent page as a tab in one TabControl and serves as the registry the
 * operations use to reach those pages. The constructor creates fifteen pages, gives each one the
 * same back color, position and size, routes both buttons of each page to one click handler, and
 * stores the pages in static fields. GetPage looks up a page by id from those statics, and
 * PageLayout forwards an id, a mode and a data array to that page's Layout. Any button click is
 * raised again as StepChangeEvent with the button as sender, and a PageManager must exist before
 * any operation's constructor calls GetPage.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SystemAgent.Page
{
    /// <summary>
    /// Pages are added through Controls, which a TabControl accepts only for TabPage objects, so
    /// PageBase has to remain a TabPage subclass.
    /// </summary>
    public class PageManager : TabControl
    {
        /// <summary>
        /// 定義Event
        /// </summary>
        public event StepChangeDelegate StepChangeEvent;

        //建立事件Delegate
        public delegate void StepChangeDelegate(object sender);

        /// <summary>
        /// 各介面說明如下
        /// m_PageMain - 主功能選單選項
        /// m_PageInfo - 系統資訊
        /// m_PageSelectBackup - 選擇備份檔(保留等有須求時擴充)
        /// m_PageSelectRestore - 選擇回復檔(保留等有須求時擴充)
        /// m_PageSysFunc - 系統功能選單
        /// m_PageSB - 系統備份
        /// m_PageSR - 系統回復
        /// m_PageFileDialog - 檔案瀏覽器
        /// m_PageConfirm - 確認畫面(使用通用的確認畫面)
        /// m_PageSetLcd - 資訊介面設定(使用通用的資訊介面設定)
        /// m_PageFormatConfirm - 格式化確認畫面
        /// m_PageFinish - 完成畫面
        /// </summary>
        static PageMain m_PageMain = null;
        /// <summary>
        /// These fields are static even though the instance constructor fills them. A second
        /// PageManager overwrites all of them, after which GetPage returns the newer pages while
        /// the first manager still holds the older ones.
        /// </summary>
        static PageInfo m_PageInfo = null;
        static PageSelectBackup m_PageSelectBackup = null;
        static PageSelectRestore m_PageSelectRestore = null;
        static PageSelectInstall m_PageSelectInstall = null;
        static PageSysFunc m_PageSysFunc = null;
        static PageSB m_PageSB = null;
        static PageSR m_PageSR = null;
        static PageABRestore m_PageABRestore = null;
        static PageFileDialog m_PageFileDialog = null;
        static PageConfirm m_PageConfirm = null;
        static PageSetLcd m_PageSetLcd = null;
        static PageFormatConfirm m_PageFormatConfirm = null;
        static PageDoubleConfirm m_PageDoubleConfirm = null;
        static PageFinish m_PageFinish = null;

        /// <summary>
        /// 建立所有TabPage頁面
        /// 設定背景色、位置與尺寸，並將頁面按鈕事件導向同一handler
        /// </summary>
        public PageManager()
        {
            // Pages are added in creation order, which sets their tab order, so MAIN, added first,
            // takes the first tab.
            m_PageMain = new PageMain(EPageId.MAIN);
            m_PageMain.BackColor = UIUtility._Color.PageBack;
            m_PageMain.Location = new Point(0, 28);
            // All fifteen pages use the same origin (0,28) and the same size, 800x502.
            m_PageMain.Size = new Size(800, 502);
            // Back and Next both go to btnChangeStep_Click, so a subscriber to StepChangeEvent has
            // to tell them apart from the sender object alone.
            m_PageMain.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageMain.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageMain);

            // Same setup as MAIN; the blocks below repeat it for each page and differ only in
            // class, id and field.
            m_PageInfo = new PageInfo(EPageId.INFO);
            m_PageInfo.BackColor = UIUtility._Color.PageBack;
            m_PageInfo.Location = new Point(0, 28);
            m_PageInfo.Size = new Size(800, 502);
            m_PageInfo.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageInfo.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageInfo);

            m_PageSelectBackup = new PageSelectBackup(EPageId.SELECT_BACKUP);
            m_PageSelectBackup.BackColor = UIUtility._Color.PageBack;
            m_PageSelectBackup.Location = new Point(0, 28);
            m_PageSelectBackup.Size = new Size(800, 502);
            m_PageSelectBackup.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageSelectBackup.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageSelectBackup);

            m_PageSelectRestore = new PageSelectRestore(EPageId.SELECT_RESTORE);
            m_PageSelectRestore.BackColor = UIUtility._Color.PageBack;
            m_PageSelectRestore.Location = new Point(0, 28);
            m_PageSelectRestore.Size = new Size(800, 502);
            m_PageSelectRestore.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageSelectRestore.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageSelectRestore);

            m_PageSelectInstall = new PageSelectInstall(EPageId.SELECT_INSTALL);
            m_PageSelectInstall.BackColor = UIUtility._Color.PageBack;
            m_PageSelectInstall.Location = new Point(0, 28);
            m_PageSelectInstall.Size = new Size(800, 502);
            m_PageSelectInstall.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageSelectInstall.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageSelectInstall);

            // SYSTEM_FUNCTION is the menu whose option list OperationSystemFunction reads to
            // choose the next mode.
            m_PageSysFunc = new PageSysFunc(EPageId.SYSTEM_FUNCTION);
            m_PageSysFunc.BackColor = UIUtility._Color.PageBack;
            m_PageSysFunc.Location = new Point(0, 28);
            m_PageSysFunc.Size = new Size(800, 502);
            m_PageSysFunc.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageSysFunc.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageSysFunc);

            // This page also supplies SrcPath, which OperationSB passes on to the file dialog.
            m_PageSB = new PageSB(EPageId.SYSTEM_BACKUP);
            m_PageSB.BackColor = UIUtility._Color.PageBack;
            m_PageSB.Location = new Point(0, 28);
            m_PageSB.Size = new Size(800, 502);
            m_PageSB.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageSB.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageSB);

            m_PageSR = new PageSR(EPageId.SYSTEM_RESTORE);
            m_PageSR.BackColor = UIUtility._Color.PageBack;
            m_PageSR.Location = new Point(0, 28);
            m_PageSR.Size = new Size(800, 502);
            m_PageSR.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageSR.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageSR);

            // The A/B restore page also has its Next button wired, even though its Layout hides
            // that button.
            m_PageABRestore = new PageABRestore(EPageId.AB_RESTORE);
            m_PageABRestore.BackColor = UIUtility._Color.PageBack;
            m_PageABRestore.Location = new Point(0, 28);
            m_PageABRestore.Size = new Size(800, 502);
            m_PageABRestore.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageABRestore.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageABRestore);

            // There is one file dialog object, and both the backup and the restore operations get
            // it through GetPage.
            m_PageFileDialog = new PageFileDialog(EPageId.FILE_DIALOG);
            m_PageFileDialog.BackColor = UIUtility._Color.PageBack;
            m_PageFileDialog.Location = new Point(0, 28);
            m_PageFileDialog.Size = new Size(800, 502);
            m_PageFileDialog.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageFileDialog.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageFileDialog);

            m_PageConfirm = new PageConfirm(EPageId.CONFIRM);
            m_PageConfirm.BackColor = UIUtility._Color.PageBack;
            m_PageConfirm.Location = new Point(0, 28);
            m_PageConfirm.Size = new Size(800, 502);
            m_PageConfirm.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageConfirm.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageConfirm);

            m_PageSetLcd = new PageSetLcd(EPageId.SET_LCD);
            m_PageSetLcd.BackColor = UIUtility._Color.PageBack;
            m_PageSetLcd.Location = new Point(0, 28);
            m_PageSetLcd.Size = new Size(800, 502);
            m_PageSetLcd.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageSetLcd.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageSetLcd);

            // FORMAT_CONFIRM, DOUBLE_CONFIRM and FINISH form the disk A format flow that
            // OperationFormatDisk runs in that order.
            m_PageFormatConfirm = new PageFormatConfirm(EPageId.FORMAT_CONFIRM);
            m_PageFormatConfirm.BackColor = UIUtility._Color.PageBack;
            m_PageFormatConfirm.Location = new Point(0, 28);
            m_PageFormatConfirm.Size = new Size(800, 502);
            m_PageFormatConfirm.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageFormatConfirm.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageFormatConfirm);

            // DOUBLE_CONFIRM is reused by the backup, restore and format modes, and its Layout
            // picks the warning by mode.
            m_PageDoubleConfirm = new PageDoubleConfirm(EPageId.DOUBLE_CONFIRM);
            m_PageDoubleConfirm.BackColor = UIUtility._Color.PageBack;
            m_PageDoubleConfirm.Location = new Point(0, 28);
            m_PageDoubleConfirm.Size = new Size(800, 502);
            m_PageDoubleConfirm.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageDoubleConfirm.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageDoubleConfirm);

            // Only one PageFinish exists, so every flow that reaches FINISH gets this same object,
            // and its Layout branches on the mode.
            m_PageFinish = new PageFinish(EPageId.FINISH);
            m_PageFinish.BackColor = UIUtility._Color.PageBack;
            m_PageFinish.Location = new Point(0, 28);
            m_PageFinish.Size = new Size(800, 502);
            m_PageFinish.btnBack.Click += new EventHandler(this.btnChangeStep_Click);
            m_PageFinish.btnNext.Click += new EventHandler(this.btnChangeStep_Click);
            this.Controls.Add(m_PageFinish);
        }

        /// <summary>
        /// 對所有介面初始化
        /// </summary>
        /// <param name="PageId">頁面ID變數</param>
        /// <param name="OpMode">操作模式</param>
        /// <param name="data">傳遞物件</param>
        public void PageLayout(EPageId PageId, EOperation OpMode, Object[] data)
        {
            // Calls Layout on the page stored for PageId and passes OpMode and data through
            // unchanged; an id with no case lays out nothing and raises no error. Each page reads
            // data in its own way: PageFinish reads data[0], while PageFormatConfirm accepts null
            // and shows its default warning.
            switch (PageId)
            {
                case EPageId.MAIN:
                    m_PageMain.Layout(OpMode, data);
                    break;
                case EPageId.INFO:
                    m_PageInfo.Layout(OpMode, data);
                    break;
                case EPageId.SELECT_BACKUP:
                    m_PageSelectBackup.Layout(OpMode, data);
                    break;
                case EPageId.SELECT_RESTORE:
                    m_PageSelectRestore.Layout(OpMode, data);
                    break;
                case EPageId.SELECT_INSTALL:
                    m_PageSelectInstall.Layout(OpMode, data);
                    break;
                case EPageId.SYSTEM_FUNCTION:
                    m_PageSysFunc.Layout(OpMode, data);
                    break;
                case EPageId.SYSTEM_BACKUP:
                    m_PageSB.Layout(OpMode, data);
                    break;
                case EPageId.SYSTEM_RESTORE:
                    m_PageSR.Layout(OpMode, data);
                    break;
                case EPageId.AB_RESTORE:
                    m_PageABRestore.Layout(OpMode, data);
                    break;
                // The shared file dialog receives the operation's array: a path or null, an empty
                // string, and an optional true for removable drives.
                case EPageId.FILE_DIALOG:
                    m_PageFileDialog.Layout(OpMode, data);
                    break;
                case EPageId.SET_LCD:
                    m_PageSetLcd.Layout(OpMode, data);
                    break;
                case EPageId.CONFIRM:
                    m_PageConfirm.Layout(OpMode, data);
                    break;
                case EPageId.FORMAT_CONFIRM:
                    m_PageFormatConfirm.Layout(OpMode, data);
                    break;
                case EPageId.DOUBLE_CONFIRM:
                    m_PageDoubleConfirm.Layout(OpMode, data);
                    break;
                case EPageId.FINISH:
                    m_PageFinish.Layout(OpMode, data);
                    break;
            }
        }

        /// <summary>
        /// 以ID回傳對應的頁面
        /// </summary>
        /// <param name="PageId">頁面ID值</param>
        /// <returns>頁面</returns>
        public static PageBase GetPage(EPageId PageId)
        {
            // Reads the static fields, so every id returns null until a PageManager has been
            // constructed. Operation constructors cast this result, and casting null succeeds, so
            // an operation created too early ends up with null page fields instead of failing at
            // once.
            switch (PageId)
            {
                case EPageId.MAIN :
                    return m_PageMain;
                case EPageId.INFO :
                    return m_PageInfo;
                case EPageId.SELECT_BACKUP :
                    return m_PageSelectBackup;
                case EPageId.SELECT_RESTORE :
                    return m_PageSelectRestore;
                case EPageId.SELECT_INSTALL:
                    return m_PageSelectInstall;
                case EPageId.SYSTEM_FUNCTION :
                    return m_PageSysFunc;
                case EPageId.SYSTEM_BACKUP :
                    return m_PageSB;
                case EPageId.SYSTEM_RESTORE :
                    return m_PageSR;
                case EPageId.AB_RESTORE :
                    return m_PageABRestore;
                case EPageId.FILE_DIALOG :
                    return m_PageFileDialog;
                case EPageId.SET_LCD :
                    return m_PageSetLcd;
                case EPageId.CONFIRM :
                    return m_PageConfirm;
                case EPageId.FORMAT_CONFIRM:
                    return m_PageFormatConfirm;
                case EPageId.DOUBLE_CONFIRM:
                    return m_PageDoubleConfirm;
                case EPageId.FINISH:
                    return m_PageFinish;
                // Any id not listed here returns null, and the operation constructors that call
                // this method do not check for it.
                default:
                    return null;
            }
        }

        /// <summary>
        /// 將所有頁面按鈕事件由此handler導引
        /// </summary>
        /// <param name="sender">來自頁面物件</param>
        /// <param name="e">空傳遞</param>
        private void btnChangeStep_Click(object sender, EventArgs e)
        {
            // Raises the event again with the clicked button as sender, not the page, and drops
            // the EventArgs. The event is invoked without a null check, so a handler must be
            // attached before any page button is clicked; otherwise the call throws
            // NullReferenceException.
            this.StepChangeEvent(sender);
        }
    }
}
