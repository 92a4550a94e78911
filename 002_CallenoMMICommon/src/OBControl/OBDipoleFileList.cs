/*
 * Shows a directory's files and subdirectories in a list view, reading the listing through an
 * OBDipoleFileListData object and checking and deleting through OcApiTCP. Setting DirPath resets
 * the path state and calls RefreshFileList. That clears the view, reloads the listing, adds the
 * subdirectory rows and adds file rows through AddFileList. The Tag of each file row holds the
 * full name that deletions use, and the insert and remove overrides change the view and FileList
 * at the same index.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

using CustomizeTool;

namespace Calleno.MMICommon.OBControl
{
    public class OBDipoleFileList : OBFileList
    {
        /// <summary>
        /// Holds the listing for the current path; it is reloaded through SetPathFilter in
        /// RefreshFileList and read by every getter below.
        /// </summary>
        OBDipoleFileListData m_FileListArray = new OBDipoleFileListData();
        /// <summary>
        /// True once the hidden file name was met; AddFileList then starts its next batch one index
        /// further, because that file has no row.
        /// </summary>
        bool m_bHideFileSkipped = false;

        public OBDipoleFileList()
            : base()
        { }

        // Dir Path
        public override string DirPath
        {
        	get { return m_szDirPath; }
        	set 
            {
                m_szDirPath = value;
                // A new path starts over: the path sequence is cleared and SetTopDir(true) is
                // called before the listing is reloaded.
                m_szDirPathSeq.Clear();

                // parsing dir name
                SetTopDir(true);
                m_szInnerDirPath = m_szDirPath;
                m_szPathRoot = GetPathRoot(m_szInnerDirPath);

                RefreshFileList();
            }
        }

        // Show SubDir
        public override bool ShowSubDir
        {
            get { return m_bShowSubDir; }
            set
            {
                m_bShowSubDir = value;
                // Also passed to the data object, so the listing and this control use the same
                // setting.
                m_FileListArray.bShowSubDir = value;
            }
        }

        // Refresh File Content
        public override void RefreshFileList()
        {
            m_nFileIndex = 0;
            m_nSubDirsCount = 0;
            m_nFilesCount = 0;
            m_bHideFileSkipped = false;
            m_FileListView.Items.Clear();

            // The network CNC folder needs WNet.ConnectToNetDir to succeed first; if it fails, the
            // view stays empty with all counts at zero.
            if ((Str.Equ(m_szInnerDirPath, "\\NETWORK\\CNC")) &&
               !(WNet.ConnectToNetDir()))
            {
                return;
            }
            m_FileListArray.SetPathFilter(m_szInnerDirPath, m_szFilter, m_bTopDir);

            // A missing directory also leaves the view empty, because the counts are read only
            // after this check.
            if (!(OcApiTCP.TCPDirExists(m_szInnerDirPath)))
            {
                return;
            }
            m_nFilesCount = m_FileListArray.FileList.Count;
            m_nSubDirsCount = m_FileListArray.SubDirList.Count;
            if (m_bShowSubDir)
            {
                for (int i = 0; i < m_FileListArray.SubDirList.Count; i++)
                {
                    AddFileListItem(m_FileListView, (int)INDEX.INDEX_DIR,
                    m_FileListArray.SubDirList[i], "", "", "", "");
                }
            }

            AddFileList();
            // The timer is started only once the control has a parent.
            if (Parent != null)
            {
                m_tmrFileListView.Enabled = true;
            }
        }

        // Set Focus
        public override void SetFocus()
        {
            if (!m_bSelected)
            {
                return;
            }

            Focus();
            m_FileListView.Focus();

            // When items exist but none is selected, the first one is focused and selected;
            // otherwise the current selection stays.
            if (m_FileListView.Items.Count > 0 && ListViewIndexValue() < 0)
            {
                m_FileListView.Items[0].Focused = true;
                m_FileListView.Items[0].Selected = true;
                m_FileListView.Update();
            }
        }

        // Set Focus Item
        public override void SetFocus(string itemName)
        {
            if (!m_bSelected)
            {
                return;
            }

            Focus();
            m_FileListView.Focus();

            if (m_FileListView.Items.Count <= 0)
            {
                return;
            }

            int index = ListViewIndexValue();
            if (index >= 0)
            {
                m_FileListView.Items[index].Focused = false;
                m_FileListView.Items[index].Selected = false;
            }

            // Falls back to the first row when no row matches. The match is made against the
            // displayed first column, which lacks the extension when extensions are hidden, so
            // itemName must be given in that form.
            int newIndex = 0;
            int itemsCount = m_FileListView.Items.Count;
            for (int i = 0; i < itemsCount; i++)
            {
                if (m_FileListView.Items[i].SubItems[0].Text == itemName)
                {
                    newIndex = i;
                    break;
                }
            }
            
            m_FileListView.Items[newIndex].Focused = true;
            m_FileListView.Items[newIndex].Selected = true;
            m_FileListView.Update();
        }

        // Get item type
        public override string GetItemType(int nIndex)
        {
            return m_FileListArray.GetItemType(nIndex);
        }

        // Get File Name by index
        public override string GetFileName(int nIndex)
        {
            return m_FileListArray.GetFileName(nIndex);
        }

        // Get File Size
        public override string GetFileSize(int nIndex)
        {
            return m_FileListArray.GetFileSize(nIndex);
        }

        // Get File Date
        public override string GetFileDate(int nIndex)
        {
            return m_FileListArray.GetFileDate(nIndex);
        }

        // Delete all checked files
        public override void DoDeleteCheckedFiles()
        {
            // Works only in multi-select mode; each checked row is handled on its own, and a
            // failure shows a message and moves on.
            if (!m_bMultiSelected)
            {
                return;
            }

            int i = 0;
            int count = 0;
            ListViewItem Item = null;
            string name = "";

            count = m_FileListView.Items.Count;
            for (i = 0; i < count; i++)
            {
                Item = m_FileListView.Items[i];
                // The Tag holds the full file name even when the shown text lacks its extension;
                // rows without a Tag, such as subdirectory rows, fall back to the text.
                name = (Item.Tag as string) ?? Item.Text;
                if (!(Item.Checked))
                {
                    continue;
                }

                // 檔案正在使用
                if (Machine.isFileInUse(name) && (m_szInnerDirPath != Paths.Dir.Macro))
                {
                    ShowMessageBox.Show(name + ResMap.Lookup("MMI::Program::DelFileInhibit"),
                                                ResMap.Lookup("MMI::FileMgr::Title"));
                    continue;
                }

                // Files reported in use were skipped above unless the current directory is
                // Paths.Dir.Macro; the rest are deleted by full path through OcApiTCP.
                if (!(OcApiTCP.TCPFileDelete(m_szInnerDirPath + "\\" + name)))
                {
                    ShowMessageBox.Show(name + ResMap.Lookup("MMI::Program::FileDeleteFail"),
                                                ResMap.Lookup("MMI::FileMgr::Title"));
                }
            }

            // The view is rebuilt after the loop, so deleted rows disappear and rows that failed
            // to delete remain.
            RefreshFileList();
        }

        protected override void AddFileList()
        {
            int i, j;
	        int begin = 0;
	        int count = 0;

            string szFileName = "";
            string szFileSize = "";
            string szFileDate = "";
            string szFileComment = "";
            string szFullName = "";

            try
            {
                // The start index counts the rows already shown, plus one if the hidden file was
                // skipped: if a batch of 200 skipped it, 199 rows show and the next batch starts
                // at 200.
                begin = m_FileListView.Items.Count + (m_bHideFileSkipped ? 1 : 0);
                // An empty file list still sets focus, leaving only any subdirectory rows in the
                // view.
                if (m_FileListArray.FileList.Count == 0)
                {
                    SetFocus();
                    return;
                }

                // Rows are added at most 200 per call, and each call resumes after the last index
                // read. For example, 450 files and no subdirectories give 200, then 200, then 50
                // rows.
                count = m_FileListArray.FileList.Count - begin + m_nSubDirsCount;
                if (count > 200)
                {
                    count = 200;
                }
                m_FileListView.BeginUpdate();

                for (i = 0; i < count; i++)
                {
                    szFileName = "";
                    szFileSize = "";
                    szFileDate = "";
                    szFileComment = "";

                    szFileName = m_FileListArray.GetFileName(begin + i);
                    // The hidden file gets no row but still uses one of this batch's count.
                    if (szFileName == m_szHideFileName)
                    {
                        m_bHideFileSkipped = true;
                        continue;
                    }
                    szFullName = szFileName;

                    // hide extend name
                    if (!(m_bShowExtName))
                    {
                        // Cuts at the first dot, so "O1234.NC" shows as "O1234" and "a.b.c" as
                        // "a".
                        j = szFileName.IndexOf(".");
                        if (j >= 0)
                        {
                            szFileName = szFileName.Substring(0, j);
                        }
                    }
                    szFileSize = m_FileListArray.GetFileSize(begin + i);	    //檔案大小
                    szFileDate = m_FileListArray.GetFileDate(begin + i);	    //檔案日期
                    szFileComment = m_FileListArray.GetFileDescription(begin + i);  // 註解

                    AddFileListItem(m_FileListView, (int)INDEX.INDEX_FILE, szFileName, szFileSize, szFileDate, szFileComment, "");
                    // The full name goes in the Tag of the row just added, because the visible
                    // text may be shortened.
                    m_FileListView.Items[m_FileListView.Items.Count - 1].Tag = szFullName;
                }

                m_FileListView.EndUpdate();
            }
            catch (Exception e)
            {
                // Any failure stops the timer and shows the stack trace.
                m_tmrFileListView.Enabled = false;
                ShowMessageBox.Show(e.StackTrace);
            }
        }

        protected override void RemoveFileListItem(ListView lvw_List, string szName)
        {
            int i = FindItemIndex(lvw_List, szName);
            if (i != -1)
            {
                lvw_List.Items.RemoveAt(i);
                // The same index is removed from the view and from FileList, so row positions and
                // entry positions are expected to match one to one.
                m_FileListArray.FileList.RemoveAt(i);
            }
        }

        protected override void InsertFileListItem(ListView lvw_List, string szName)
        {
            TMyFileInfo FileInfo = new TMyFileInfo();

            try
            {
                int index = 0;
                ListViewItem item = new ListViewItem(szName);
                item.ImageIndex = 0;
                // A new row and an empty TMyFileInfo both go to index 0, keeping the view and
                // FileList aligned; a failure stops the timer.
                lvw_List.Items.Insert(index, item);
                m_FileListArray.FileList.Insert(index, FileInfo);
            }
            catch
            {
                m_tmrFileListView.Enabled = false;
            }
        }

        protected override void AddFileListItem(ListView lvw_List, int nItemType, string szName, string szSize, string szDate, string szComment, string szMulti)
        {
            ListViewItem item = new ListViewItem(szName);
            ListViewItem.ListViewSubItem subItem1 = new ListViewItem.ListViewSubItem();
            subItem1.Text = szSize;
            ListViewItem.ListViewSubItem subItem2 = new ListViewItem.ListViewSubItem();
            subItem2.Text = szDate;
            ListViewItem.ListViewSubItem subItem3 = new ListViewItem.ListViewSubItem();
            subItem3.Text = szComment;

            item.SubItems.Add(subItem1);
            item.SubItems.Add(subItem2);
            item.SubItems.Add(subItem3);

            if (m_bHasMultiCol)
            {
                ListViewItem.ListViewSubItem subItem4 = new ListViewItem.ListViewSubItem();
                subItem4.Text = szMulti;
                // With the extra column, szMulti sits right after the name, giving name, multi,
                // size, date, comment.
                item.SubItems.Insert(1, subItem4);
            }

            // The item type, such as INDEX_DIR or INDEX_FILE, doubles as the image index.
            item.ImageIndex = nItemType;
            lvw_List.Items.Add(item);
        }
    }
}
