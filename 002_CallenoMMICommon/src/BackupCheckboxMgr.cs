/*
 * Drives the backup item checkboxes on a template browser by reading and writing string properties
 * named "BackupItemGroup.<item>.Select" and "BackupItemGroup.<item>.Enabled", whose values are
 * "True" or "False". Each construction builds the item list from the first 17 EBackupItem names,
 * and that order gives the index every index-based method takes. The select, enable and focus
 * methods only change browser properties. The cached checked flags in the list change only when
 * UpdateItemList, or GetCheckedList through it, copies the browser state in. Besides the listed
 * items, an ObmeTec checkbox and a SelectAll button are addressed by fixed names.
 */
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon
{
    public class BackupCheckboxMgr
    {
        /// <summary>
        /// One row of the item list: its position in the list, the item name used inside the
        /// property keys, and the last checked state read back from the browser.
        /// </summary>
        private class m_CheckBoxProperty
        {
            public int m_nOrder;
            public string m_szParmName;
            public bool m_isChecked;

            public m_CheckBoxProperty(int nOrder, string szParmName, bool isChecked)
            {
                this.m_nOrder = nOrder;
                this.m_szParmName = szParmName;
                this.m_isChecked = isChecked;
            }
        };

        /// <summary>
        /// These are static, so every instance shares the focus position, the count and the list,
        /// and constructing a new instance rebuilds them for all.
        /// </summary>
        static private int m_nFocusIndex;
        static private int m_nItemsNum;
        static private List<m_CheckBoxProperty> m_ItemsList;

        private IBackupItemMgr m_BackupItemMgr;
        private BackupItemList m_BackupItemList;

        public BackupCheckboxMgr()
        {
            m_BackupItemList = new BackupItemList();
            m_BackupItemMgr = new BackupItemMgr(m_BackupItemList.GetBackupItemList());
            m_ItemsList = new List<m_CheckBoxProperty>();

            // The list was created on the line above, so this always fills it.
            if (m_ItemsList.Count == 0)
            {
                initialItemsList();
            }
        }

        public void SelectItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemChecked, szItemCheckBox;

            szItemChecked = GetItemNamebyID(ItemIndex);
            szItemCheckBox = "BackupItemGroup." + szItemChecked + ".Select";

            ocBrowser.ComponentProperty[szItemCheckBox] = "True";
        }

        public void UnSelectItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemChecked, szItemCheckBox;

            szItemChecked = GetItemNamebyID(ItemIndex);
            szItemCheckBox = "BackupItemGroup." + szItemChecked + ".Select";

            ocBrowser.ComponentProperty[szItemCheckBox] = "False";
        }


        public void SelectObmeTec(OCBrowser ocBrowser)
        {
            string szItemCheckBox;
            szItemCheckBox = "BackupItemGroup." + "ObmeTec" + ".Select";
            ocBrowser.ComponentProperty[szItemCheckBox] = "True";
        }

        public void UnSelectObmeTec(OCBrowser ocBrowser)
        {
            string szItemCheckBox;
            szItemCheckBox = "BackupItemGroup." + "ObmeTec" + ".Select";
            ocBrowser.ComponentProperty[szItemCheckBox] = "False";
        }


        public void SelectAllMBItem(OCBrowser ocBrowser)
        {
            // Sets only the SelectAll control's property; no item's Select value is written here.
            ocBrowser.ComponentProperty["BackupItemGroup.SelectAll.Select"] = "True";
        }

        /// <summary>
        /// Clears the Select value of every listed item one by one; the ObmeTec checkbox is left as
        /// it is.
        /// </summary>
        public void UnSelectAllMBItem(OCBrowser ocBrowser)
        {
            string szItemCheckBox;

            for (int i = 0; i < m_nItemsNum; i++)
            {
                szItemCheckBox = "BackupItemGroup." + m_ItemsList[i].m_szParmName + ".Select";
                ocBrowser.ComponentProperty[szItemCheckBox] = "False";
            }
        }

        public void SwitchFocusedItem(OCBrowser ocBrowser)
        {
            // The focused control's name is used directly as the key prefix, so it must already
            // carry the "BackupItemGroup." part, as the focus methods below set it.
            string szItemFocused = ocBrowser.FocusName;
            string szItemCheckBox = szItemFocused + ".Select";

            // Any value other than "True", including an empty one, becomes "True".
            if (ocBrowser.ComponentProperty[szItemCheckBox] == "True")
            {
                ocBrowser.ComponentProperty[szItemCheckBox] = "False";
            }
            else
            {
                ocBrowser.ComponentProperty[szItemCheckBox] = "True";
            }
        }

        public void EnableItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemChecked, szItemCheckBox;

            szItemChecked = GetItemNamebyID(ItemIndex);
            szItemCheckBox = "BackupItemGroup." + szItemChecked + ".Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "True";
        }

        public void DisableItem(OCBrowser ocBrowser, int ItemIndex)
        {
            string szItemChecked, szItemCheckBox;

            szItemChecked = GetItemNamebyID(ItemIndex);
            szItemCheckBox = "BackupItemGroup." + szItemChecked + ".Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "False";
        }

        public void EnableAllItem(OCBrowser ocBrowser)
        {
            string szItemCheckBox;

            for (int i = 0; i < m_nItemsNum; i++)
            {
                szItemCheckBox = "BackupItemGroup." + m_ItemsList[i].m_szParmName + ".Enabled";
                ocBrowser.ComponentProperty[szItemCheckBox] = "True";
            }

            szItemCheckBox = "BackupItemGroup.ObmeTec.Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "True";

            szItemCheckBox = "BackupItemGroup.SelectAll.Enabled"; //Select All is uc_btn
            ocBrowser.ComponentProperty[szItemCheckBox] = "True";
        }

        public void DisableAllItem(OCBrowser ocBrowser)
        {
            string szItemCheckBox;

            for (int i = 0; i < m_nItemsNum; i++)
            {
                // Goes through DisableItem, so each key is built from the item name at index i.
                DisableItem(ocBrowser, i);
            }

            szItemCheckBox = "BackupItemGroup.ObmeTec.Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "False";

            szItemCheckBox = "BackupItemGroup.SelectAll.Enabled"; //Select All is uc_btn
            ocBrowser.ComponentProperty[szItemCheckBox] = "False";
        }

        public void EnableSelectAllBtn(OCBrowser ocBrowser)
        {
            string szItemCheckBox;
            szItemCheckBox = "BackupItemGroup.SelectAll.Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "True";
        }

        public void DisableSelectAllBtn(OCBrowser ocBrowser)
        {
            string szItemCheckBox;
            szItemCheckBox = "BackupItemGroup.SelectAll.Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "False";
        }

        public void EnableObmeTec(OCBrowser ocBrowser)
        {
            string szItemCheckBox;
            szItemCheckBox = "BackupItemGroup.ObmeTec.Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "True";
        }

        public void DisableObmeTec(OCBrowser ocBrowser)
        {
            string szItemCheckBox;
            szItemCheckBox = "BackupItemGroup.ObmeTec.Enabled";
            ocBrowser.ComponentProperty[szItemCheckBox] = "False";
        }

        public void UpdateItemList(OCBrowser ocBrowser)
        {
            // Copies the browser's Select values into the cached m_isChecked flags that
            // isAnyItemsChecked and isItemChecked(int) read.
            for (int i = 0; i < m_nItemsNum; i++)
            {
                m_CheckBoxProperty CBProperty = m_ItemsList[i];
                int nOrder = CBProperty.m_nOrder;
                string szItemCheckBox = "BackupItemGroup." +
                    CBProperty.m_szParmName + ".Select";

                string szItemStatus = ocBrowser.ComponentProperty[szItemCheckBox];
                // An unset property comes back empty and counts as unchecked; any other text must
                // be "True" or "False" for Convert.ToBoolean.
                if (szItemStatus.Length == 0)
                {
                    szItemStatus = "False"; //null to False
                }

                bool isChecked = Convert.ToBoolean(szItemStatus); //True or False
                // m_nOrder equals the row's own index, as set in initialItemsList, so this writes
                // back to the same row.
                m_ItemsList[nOrder].m_isChecked = isChecked;
            }
        }

        /// <summary>
        /// 當範本浏覽器一開始要求使用者選取備份項目時，呼叫此函式。
        /// 使焦點自動跳至下一個啟動的項目
        /// </summary>
        public void FocusNextItem(OCBrowser ocBrowser)
        {
            // Starts one past the current focus and wraps around, checking every other item once
            // but never the current one; with 17 items and focus 16 it tries 0, 1, ... 15. If none
            // is enabled, the focus and m_nFocusIndex stay as they were.
            for (int i = 1; i < m_nItemsNum; i++)
            {
                int nFocusIndex = (m_nFocusIndex + i) % m_nItemsNum;
                string szItemChecked = GetItemNamebyID(nFocusIndex);
                string szEnabled = ocBrowser.ComponentProperty
                                    ["BackupItemGroup." + szItemChecked + ".Enabled"];
                if (szEnabled == "True")
                {
                    ocBrowser.SetFocusTo("BackupItemGroup." + szItemChecked);
                    m_nFocusIndex = nFocusIndex;
                    return;
                }
            }
        }

        /// <summary>
        /// 範本浏覽器開始時，要求使用者選取備份項目。
        /// 此函式跳至頭一個啟動的項目
        /// </summary>
        public void FocusFirstEnableItem(OCBrowser ocBrowser)
        {
            // Scans from index 0 and records the index it focuses so FocusNextItem continues from
            // there; nothing changes when every item is disabled.
            for (int i = 0; i < m_nItemsNum; i++)
            {
                string szItemChecked = GetItemNamebyID(i);
                string szEnabled = ocBrowser.ComponentProperty
                                    ["BackupItemGroup." + szItemChecked + ".Enabled"];
                if (szEnabled == "True")
                {
                    ocBrowser.SetFocusTo("BackupItemGroup." + szItemChecked);
                    m_nFocusIndex = i;
                    return;
                }
            }
        }

        public bool[] GetCheckedList(OCBrowser ocBrowser)
        {
            // Refreshes the cached flags first so the array matches what the browser shows now;
            // element i belongs to item i.
            UpdateItemList(ocBrowser);
            bool[] arrBool = new bool[m_nItemsNum];
            for (int i = 0; i < m_ItemsList.Count; i++)
            {
                m_CheckBoxProperty CBProperty = m_ItemsList[i];
                arrBool[i] = CBProperty.m_isChecked;
            }
            return arrBool;
        }

        public List<string> GetItemList()
        {
            List<string> ItemList = new List<string>();
            for (int i = 0; i < m_nItemsNum; i++)
            {
                ItemList.Add(m_ItemsList[i].m_szParmName);
            }
            return ItemList;
        }

        public int GetItemsNum()
        {
            return m_nItemsNum;
        }
        public string GetItemNamebyID(int nItemID)
        {
            // An index outside 0 to m_nItemsNum - 1 throws, as the List indexer does.
            return m_ItemsList[nItemID].m_szParmName;
        }
        public bool isAnyItemsChecked()
        {
            // Reads only the cached flags, so the answer reflects the last UpdateItemList or
            // GetCheckedList call.
            for (int i = 0; i < m_nItemsNum; i++)
            {
                m_CheckBoxProperty m_Property = m_ItemsList[i];
                if (m_Property.m_isChecked) return true;
            }
            return false;
        }

        public bool isSBSelected(OCBrowser ocBrowser)
        {
            string szItemCheckBox = "BackupItemGroup." + "ObmeTec" + ".Select";
            string szItemStatus = ocBrowser.ComponentProperty[szItemCheckBox];
            // A missing ObmeTec value counts as unchecked.
            if (szItemStatus == null) szItemStatus = "False"; //null to False
            bool isChecked = Convert.ToBoolean(szItemStatus); //True or False
            return isChecked;
        }

        public bool isItemChecked(OCBrowser ocBrowser, string szItemName)
        {
            string szItemCheckBox = "BackupItemGroup." + szItemName + ".Select";
            string szItemStatus = ocBrowser.ComponentProperty[szItemCheckBox];
            // Unlike UpdateItemList, there is no empty-value fallback here, so the property must
            // hold "True" or "False".
            bool isChecked = Convert.ToBoolean(szItemStatus);
            return isChecked;
        }

        public bool isItemChecked(int nItemID)
        {
            return m_ItemsList[nItemID].m_isChecked;
        }

        private void initialItemsList()
        {
            // Takes EBackupItem values 0 through 16 by name; each row starts unchecked, with its
            // order equal to its index.
            for (int i = 0; i < 17; i++)
            {
                string szParmName = ((EBackupItem)i).ToString();
                m_ItemsList.Add(new m_CheckBoxProperty(i, szParmName, false));
            }
            m_nItemsNum = m_ItemsList.Count;
        }

        private void UpdateItemNum()
        {
            // Keeps m_nItemsNum in step with the list size, which every loop here uses as its
            // bound.
            m_nItemsNum = m_ItemsList.Count;
        }

        private void ASSERT(string str)
        {
            // Always throws an Exception carrying the given text.
            throw new Exception(str);
        }
    };
}
