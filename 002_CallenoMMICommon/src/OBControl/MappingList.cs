/*
 * Holds component-to-register pairs parsed from strings such as R12 and L5, and finds a pair's
 * position by component name.
 */
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon.OBControl
{
  class MappingRtoL
  {
    private string m_szComponentName;
    private int m_nRIndex;
    private int m_nLIndex;

    public string ComponentName { get { return m_szComponentName; } }
    public int RRegister { get { return m_nRIndex; } }
    public int LRegisry { get { return m_nLIndex; } }

    /// <summary>
    /// Parse errors are swallowed, leaving any index not yet set at 0.
    /// </summary>
    public MappingRtoL(string szName, string szR, string szL)
    {
      try
      {
        m_szComponentName = szName;
        m_nRIndex = Utility.FastIntParse(szR.Replace("R", ""));
        m_nLIndex = Utility.FastIntParse(szL.Replace("L", ""));
      }
      catch (Exception) { }
    }
  }

  class MappingList : List<MappingRtoL>
  {
    /// <summary>
    /// Returns the first matching index, -1 if there is none, or -2 if an exception occurs.
    /// </summary>
    public int SearchName(string szString)
    {
      try
      {
        for (int i = 0; i < Count; ++i)
        {
          if (this[i].ComponentName == szString)
            return i;
        }
        return -1;
      }
      catch (Exception) { return -2; }
    }
  }
}
