/*
 * Groups TunningCommand entries by category name into lists kept in first-seen order. It maps
 * between "Category-Item" strings, one-based category and item numbers, and the commands
 * themselves. AddItem creates each inner list with one command, and every lookup takes the
 * category name from a list's first element. The vendor and profile properties only store strings.
 */
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon
{
    public class SerialParamSchemaList
    {
        public string VendorName
        {
            set { m_szVendorName = value; }
            get { return m_szVendorName; }
        }
        public string VendorId
        {
            set { m_szVendorId = value; }
            get { return m_szVendorId; }
        }
        public string ProfileVersion
        {
            get { return m_szProfileVersion; }
            set { m_szProfileVersion = value; }
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller change this schema;
        /// returns null when no category matches.
        /// </summary>
        public List<TunningClass.TunningCommand> fetchItemList(string szCategoryName)
        {
            for (int i = 0; i < m_Candidates.Count; i++)
                if (m_Candidates[i][0].szCategoryName == szCategoryName)
                    return m_Candidates[i];

            return null;
        }

        /// <summary>
        /// Example: "Gain-P1" sets nCategory to the one-based position of category "Gain" and nItem
        /// to that of item "P1". Without a "-", both refs stay as passed. nCategory is set even
        /// when the item isn't found, and any exception, such as from a null szNo, is swallowed.
        /// </summary>
        public void TransferNoStrToValue(string szNo, ref int nCategory, ref int nItem)
        {
            try
            {
                if (szNo.IndexOf("-") < 0)
                    return;

                string szCategory = szNo.Substring(0, szNo.IndexOf("-"));
                List<TunningClass.TunningCommand> List = new List<TunningClass.TunningCommand>();
                // The loop doesn't stop at a match, so the last matching category would be the one
                // used.
                for (int i = 0; i < m_Candidates.Count; i++)
                {
                    if (m_Candidates[i][0].szCategoryName == szCategory)
                    {
                        nCategory = i + 1;
                        List = m_Candidates[i];
                    }
                }
                // Only the text after the first "-" is the item name, so "A-B-C" looks for item
                // "B-C" in category "A".
                for (int j = 0; j<List.Count; j++)
                {
                    if (List[j].szItemName == szNo.Substring(szNo.IndexOf("-") + 1))
                    {
                        nItem = j + 1;
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Inverse of TransferNoStrToValue with one-based numbers; zero, negative or out-of-range
        /// numbers give "".
        /// </summary>
        public string TransferValueToNoStr(int nCategory, int nItem)
        {
            try
            {
                if (nCategory < 1 || nItem < 1)
                    return "";

                return string.Format("{0}-{1}", m_Candidates[nCategory - 1][nItem - 1].szCategoryName, m_Candidates[nCategory - 1][nItem - 1].szItemName);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public TunningClass.TunningCommand FetchCommand(string szNo)
        {
            try
            {
                //Secret parameter 不在清單上
                if (szNo.IndexOf("-") < 0)
                    return null;

                // An unknown category makes fetchItemList return null; the exception that follows
                // is caught, and null is returned.
                List<TunningClass.TunningCommand> List = fetchItemList(szNo.Substring(0, szNo.IndexOf("-")));
                for (int j = 0; j < List.Count; j++)
                {
                    if (List[j].szItemName == szNo.Substring(szNo.IndexOf("-") + 1))
                    {
                        return List[j];
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public TunningClass.TunningCommand FetchCommand(int nCategoryNum,int nItemNum)
        {
            try
            {
                // Indexes are used directly, so both numbers are zero-based here; out-of-range
                // values give null.
                return m_Candidates[nCategoryNum][nItemNum];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public List<string> FetchCategories()
        {
            List<string> ret = new List<string>();

            for (int i = 0; i < m_Candidates.Count; i++)
                ret.Add(m_Candidates[i][0].szCategoryName);

            return ret;
        }

        public List<string> FetchCategoriesDesc()
        {
            List<string> ret = new List<string>();

            for (int i = 0; i < m_Candidates.Count; i++)
                ret.Add(m_Candidates[i][0].szCategoryDesc);

            return ret;
        }

        public List<string> GetAllParamTitleList()
        {
            List<string> DescripList = FetchCategories();
            List<string> ItemTitleList = new List<string>();

            List<TunningClass.TunningCommand> List;
            foreach (string Descrip in DescripList)
            {
                // Categories whose name starts with "Tunning" are left out; every other category
                // gives one "Category-Item" title per command.
                if (Descrip.StartsWith("Tunning"))
                    continue;
                List = fetchItemList(Descrip);
                foreach (TunningClass.TunningCommand Item in List)
                {
                    ItemTitleList.Add(Descrip + "-" + Item.szItemName);
                }
            }

            return ItemTitleList;
        }

        public int GetCategoriesCount()
        {
            return m_Candidates.Count;
        }
		
        public void AddItem(TunningClass.TunningCommand command)
        {
            // Appends to the list whose category matches, or otherwise starts a new list at the
            // end; the empty case behaves like the no-match case.
            if (m_Candidates.Count == 0)
            {
                List<TunningClass.TunningCommand> Commands = new List<TunningClass.TunningCommand>();
                Commands.Add(command);
                m_Candidates.Add(Commands);
                return;
            }

            for (int i = 0; i < m_Candidates.Count; i++)
            {
                if (m_Candidates[i][0].szCategoryName == command.szCategoryName)
                {
                    m_Candidates[i].Add(command);
                    return;
                }
            }

            List<TunningClass.TunningCommand> cmd = new List<TunningClass.TunningCommand>();
            cmd.Add(command);
            m_Candidates.Add(cmd);
        }


        private string m_szVendorId = "";
        private string m_szVendorName = "";
        private string m_szProfileVersion = "";
        /// <summary>
        /// The outer index is the category number minus one, and the inner index is the item number
        /// minus one.
        /// </summary>
        private List<List<TunningClass.TunningCommand>> m_Candidates = new List<List<TunningClass.TunningCommand>>();
    }
}
