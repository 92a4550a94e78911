/*
 * Holds a column-by-row grid of parameter descriptors for one parameter type, plus one title per
 * column, and keeps them in step with the machine language. The constructor fills every cell and
 * subscribes to Machine.Param.DoLanguageChange. When the language differs from the one last seen,
 * each descriptor reloads its description, and the column titles are rebuilt for SPLCAParam and
 * RotParam.
 */
using System.Windows.Forms;
using Calleno.MMICommon.ParamEnum;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class ParamDescriptorZone
    {
        int m_nColSize;
        int m_nRowSize;//紀錄表格尺寸
        int m_nLanguage;
        EParamType m_EParamType;
        public EParamType ParamType
        {
            get { return m_EParamType; }
        }
        /// <summary>
        /// Indexed [column, row]; the indexer below uses the same order and throws outside ColSize
        /// × RowSize.
        /// </summary>
        ParamDescriptor[,] m_ParamDescriptor;//參數表格 
        public ParamDescriptor this[int nCol, int nRow]
        {
            get { return m_ParamDescriptor[nCol, nRow]; }
        }
        public int RowSize
        {
            get { return m_nRowSize; }
        }
        public int ColSize
        {
            get { return m_nColSize; }
        }
        /// <summary>
        /// Titles are null until SetColumnTitle or a language change fills them; an index at or
        /// past ColSize throws.
        /// </summary>
        string[] m_ParamColTitle;
        public void SetColumnTitle(int nIndex, string szTitle)
        {
            m_ParamColTitle[nIndex] = szTitle;
        }
        public string GetColumnTitle(int nCol)
        {
            return m_ParamColTitle[nCol];
        }
        public ParamDescriptorZone(EParamType ParamType, int nColSize, int nRowSize)
        {
            m_nColSize = nColSize;
            m_nRowSize = nRowSize;
            m_EParamType = ParamType;

            m_ParamDescriptor = new ParamDescriptor[nColSize, nRowSize];
            m_ParamColTitle = new string[nColSize];

            for (int j = 0; j < m_nColSize; j++)
            {
                for (int i = 0; i < m_nRowSize; i++)
                {
                    m_ParamDescriptor[j, i] = new ParamDescriptor(m_EParamType);
                }
            }

            m_nLanguage = Machine.Param.Language;
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }
        private void Param_DoLanguageChange()
        {
            // An event that repeats the current language does nothing.
            if (m_nLanguage == Machine.Param.Language) return;
            //1-1-1 參數表格多語言轉換
            for (int j = 0; j < m_nColSize; j++)
            {
                for (int i = 0; i < m_nRowSize; i++)
                {
                    m_ParamDescriptor[j, i].ReloadDescription();
                }
            }
            for (int i = 0; i < m_nColSize; ++i)
            {
                // Titles are 1-based: column 0 of a RotParam zone gets the resource
                // Browser::RotParam::AxisTitle::1. Other parameter types keep whatever titles were
                // set.
                int nColIdx = i + 1;
                switch (m_EParamType)
                {
                    case EParamType.SPLCAParam:
                        {
                            string szName = ResMap.Lookup("Browser::SPLCAParam::AxisTitle::No") + nColIdx.ToString() + ResMap.Lookup("Browser::SPLCAParam::AxisTitle::Axis");
                            m_ParamColTitle[i] = szName;
                        }
                        break;

                    case EParamType.RotParam:
                        {
                            m_ParamColTitle[i] = ResMap.Lookup("Browser::RotParam::AxisTitle::" + nColIdx);
                        }
                        break;
                }
            }
            // Recorded last, so the next event is compared against the language just applied.
            m_nLanguage = Machine.Param.Language;
        }
    }
}
