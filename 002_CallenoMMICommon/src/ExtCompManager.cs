/*
 * Routes "COMP_" action commands to embedded components that are registered by instance name in a
 * shared static table. ProcessAction splits each command into a command prefix and an instance
 * name, then looks the component up. Depending on the prefix, it drives a simulation view, a text
 * editor or a file list. File-list commands run confirmation and input dialogs and change files in
 * the list's directory. They finish by reloading the list and refocusing a chosen entry. The last
 * component focused through a FOCUS command is kept for focusedExtObj.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Net.NetworkInformation;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.Disk;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 外部元件管理
    /// 
    /// 1.LT:插入的元件.背景類
    /// 2.GL:生成的元件,致下而上
    /// </summary>
    public class ExtCompManager
    {
        /// <summary>
        /// Maps instance names to ComApi.ComInfo entries. Nothing here adds entries, so lookups
        /// only find what other code has registered. Keys are matched with the default Hashtable
        /// comparer, so case matters.
        /// </summary>
        static private Hashtable m_extComps = new Hashtable();
        /// <summary>
        /// Set only by the FOCUS commands in ProcessAction; stays null until one of them runs.
        /// </summary>
        static Control m_focusExtObj=null;

        static public Hashtable extComps
        {
            get
            {
                return m_extComps;
            }
        }

        //取得正在focus的物件
        static public Control focusedExtObj
        {
            get
            {
                return m_focusExtObj;
            }
        }

        /// <summary>
        /// A name with no entry gives null from the Hashtable indexer, and the cast keeps it null,
        /// so callers must check the result.
        /// </summary>
        static public ComApi.ComInfo FindCompInfo(string name)
        {
            ComApi.ComInfo info = (ComApi.ComInfo)m_extComps[name];
            return info;
        }

        //-----------------------------------------------------
        //	Description	:ActionEventArgs事件觸發處理(COMP)
        //	Return		:void
        //-----------------------------------------------------
        static public void ProcessAction(
            object sender, 
            ActionEventArgs e)
        {
            // The uppercased copy is used only for prefix matching; the instance name is cut from
            // the original string, so its case reaches the table lookup unchanged.
            string cmdUp = e.Action.ToUpper();

            // Skips "COMP_", finds the next underscore and steps past it. For
            // "COMP_OCSREFRESH_sim1" the remainder "OCSREFRESH_sim1" has its underscore at 10, so
            // fixedlen is 10 + 5 + 1 = 16 and instName is "sim1". With no second underscore
            // IndexOf gives -1, fixedlen becomes 5, and the whole text after "COMP_" is taken as
            // the name.
            int fixedlen=cmdUp.Substring("COMP_".Length).IndexOf("_") + "COMP_".Length+"_".Length;
            string instName = e.Action.Substring(fixedlen);
            // Unknown instances and entries without a control are ignored silently.
            ComApi.ComInfo ci=(ComApi.ComInfo)m_extComps[instName];
            if (ci == null)
            {
                return;
            }
            if (ci.obj == null)
            {
                return;
            }

            // Each branch casts ci.obj to the control type its prefix implies, so a name
            // registered for another control type fails the cast here.
            if (cmdUp.StartsWith("COMP_OCS"))
            {
                OCSimuView ocsv = (OCSimuView)ci.obj;
                if (cmdUp.StartsWith("COMP_OCSREFRESH_"))
                {
                    ocsv.Refresh();
                    ocsv.Play();
                    return;
                }

                if (cmdUp.StartsWith("COMP_OCSSTEP_"))
                {
                    ocsv.Step();
                    return;
                }

                if (cmdUp.StartsWith("COMP_OCSCONTINU_"))
                {
                    // The grid unit mode is refreshed from Cnc.State[13] before each continue:
                    // zero selects metric units, any other value inch.
                    if(Cnc.State[13]==0)
                        ocsv.GridUnitMode = OCSimuView.EGridUnitMode.Metric;
                    else
                        ocsv.GridUnitMode = OCSimuView.EGridUnitMode.Inch;
                    ocsv.Play();
                    return;
                }

                if (cmdUp.StartsWith("COMP_OCSABORT_"))
                {
                    ocsv.Abort();
                    return;
                }

                if (cmdUp.StartsWith("COMP_OCSFOCUS_"))
                {
                    ocsv.Focus();
                    // Remembered so focusedExtObj reports this view.
                    m_focusExtObj = ocsv;
                    return;
                } 
            }
            else if (cmdUp.StartsWith("COMP_OCT"))
            {
                OCText ocText = (OCText)ci.obj;
                // These text-editor prefixes are matched without a trailing underscore, unlike the
                // simulation ones.
                if (cmdUp.StartsWith("COMP_OCTSAVE"))
                {
                    ocText.SaveFile(ocText.FileName);
                    return;
                }

                if (cmdUp.StartsWith("COMP_OCTFOCUS"))
                {
                    ocText.Focus();
                    m_focusExtObj = ocText;
                    return;
                }
            }
            else if (cmdUp.StartsWith("COMP_FILELT"))
            {
                OBFileList ocText = (OBFileList)ci.obj;
                // Captured before the subcommand runs; it is the entry refocused at the end unless
                // a subcommand replaces it.
                string strFileName = ocText.GetFileName(ocText.FileIndex);
                // Only this entry needs the LtView.Info cast, to reach the storage slot that
                // receives the selected file name.
                if (cmdUp.StartsWith("COMP_FILELTSTOREFOCUSITEM"))
                {
                    string fileName = ocText.GetFileName(ocText.FileIndex);
                    ComApi.PutStringToStorage(((LtView.Info)ci).selStorage, fileName);
                }
                else if (cmdUp.StartsWith("COMP_FILELTFOCUS_"))
                {
                    ocText.Focus();
                    m_focusExtObj = ocText;
                }
                else if (cmdUp.StartsWith("COMP_FILELTDELFILE"))
                {
                    //文件列表控件中删除文件路径错误，不管当前路径如何都在程序目录下进行。现已修正
                    try
                    {
                        // Any exception inside the try, whether from the dialog or the delete,
                        // ends in the DelFileFail message.
                        if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelFileCheck")
                            , ""
                            , Frm_MMIMessageBox.InputButton.YesNo
                            ) == DialogResult.Yes)
                        {
                            //路径添加了ocText.DirPath
                            System.IO.File.Delete(ocText.DirPath + "\\" + ocText.GetFileName(ocText.FileIndex));
                            // The list is not yet refreshed, so FileIndex+1 still names the entry
                            // that followed the deleted file, and focus moves there after the
                            // reload.
                            strFileName = ocText.GetFileName(ocText.FileIndex+1);
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::DelFileOK"));
                        }
                    }
                    catch
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::DelFileFail"));
                    }

                }
                else if (cmdUp.StartsWith("COMP_FILELTNEWFILE"))
                {
                    // An empty name, or a name already in the directory, creates nothing and shows
                    // no message; the list is still refreshed below.
                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "") == DialogResult.OK)
                    {
                        string strNewFileName = InputBox.InputValue.Trim();
                        if ((strNewFileName.Length > 0) && (!System.IO.File.Exists(ocText.DirPath + "\\" + strNewFileName)))
                        {
                            try
                            {
                                // The new file holds one empty line. strFileName is set only after
                                // the file is written, so a failed create leaves focus on the old
                                // entry.
                                using (System.IO.StreamWriter sw = System.IO.File.CreateText(ocText.DirPath + "\\" + strNewFileName))
                                {
                                    sw.WriteLine("");
                                }
                                strFileName = strNewFileName;
                            }
                            catch (Exception Msg)
                            {
                                ShowMessageBox.Show(Msg.Message, ResMap.Lookup("MMI::FileMgr::Title"));
                            }
                        }
                    }

                }
                else if (cmdUp.StartsWith("COMP_FILELTRENAMEFILE"))
                {
                    // The source path is taken before the dialog, so it refers to the entry
                    // selected when the command arrived.
                    string szSouceName = ocText.DirPath + "\\" + ocText.GetFileName(ocText.FileIndex);
                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), "")
                        == DialogResult.OK
                        && InputBox.InputValue.Length > 0)
                    {
                        string szTargetName = ocText.DirPath + "\\" + InputBox.InputValue;

                        // Renaming onto the path returned by Cnc.State.CurrentExeProgram(1) is
                        // refused; the early return skips the list refresh at the end.
                        if (Str.Equ(szTargetName, Cnc.State.CurrentExeProgram(1), true))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Program::RenFileInhibit"));
                            ocText.SetFocus();
                            return;
                        }

                        // Declining the overwrite also returns without refreshing the list.
                        if (System.IO.File.Exists(szTargetName))
                        {
                            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWrite"),
                                "",
                                Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.No)
                            {
                                ocText.SetFocus();
                                return;
                            }
                        }

                        try
                        {
                            // File.Move throws when the destination exists, so an existing target
                            // is deleted first. It is not deleted when it is the source path
                            // itself, because that would remove the file being moved.
                            if (System.IO.File.Exists(szTargetName) && !Str.Equ(szSouceName, szTargetName, true))
                                System.IO.File.Delete(szTargetName);
                            System.IO.File.Move(szSouceName, szTargetName);
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RenameOK"));
                            // Focus follows the file to its new name after the reload.
                            strFileName = InputBox.InputValue;
                        }
                        catch
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RenameFail"));
                        }
                    }

                }
                else if (cmdUp.StartsWith("COMP_FILELTCOPYFILE"))
                {
                    // Copy leaves strFileName on the source, so after the reload focus stays on
                    // the original file rather than on the copy.
                    strFileName = ocText.GetFileName(ocText.FileIndex);
                    string szSouceName = ocText.DirPath + "\\" + strFileName;

                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), "")
                        == DialogResult.OK
                        && InputBox.InputValue.Length > 0)
                    {
                        string szTargetName = ocText.DirPath + "\\" + InputBox.InputValue;

                        // As with rename, the target may not be the path from
                        // Cnc.State.CurrentExeProgram(1), and an existing file needs confirmation;
                        // both refusals return before the list refresh.
                        if (Str.Equ(szTargetName, Cnc.State.CurrentExeProgram(1), true))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWriteInhibit"));
                            ocText.SetFocus();
                            return;
                        }

                        if (System.IO.File.Exists(szTargetName))
                        {
                            if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWrite"),
                                "",
                                Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.No)
                            {
                                ocText.SetFocus();
                                return;
                            }
                        }

                        try
                        {
                            Calleno.MMICommon.Tools.Disk.File.CopyFile(szSouceName, szTargetName, false, true);
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyOk"));
                        }
                        catch
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyFail"));
                        }
                    }
                }
                // Runs after every file-list subcommand that did not return early, including
                // unrecognised ones and failed operations. The list then shows the directory's
                // current contents, and focus lands on strFileName.
                ocText.RefreshFileList();
                ocText.SetFocus(strFileName);
            }
        }
    }
}
