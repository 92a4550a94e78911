/*
 * Describes the backup item for the parameter extension data: one system resource file plus six
 * string files spread over three language folders. The constructor fills the path list and then
 * picks a copier, which receives that list and does all copying. Each source is an absolute
 * resource path, while each destination is relative, under a folder named after the item, so
 * callers can place the whole set under any backup root.
 */
using System;
using System.Collections.Generic;

//my namespace
using Calleno.MMICommon.BackupRestore;

namespace Calleno.MMICommon.BackupRestore
{
    public class ParameterExt : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;

        string m_szDirname;
    public ParameterExt()
    {
        m_PathList = new List<PathPair>();

        InitPath();
        InitCopyFunc();
    
    }

    public bool CopyCNCDataTo(string szDesDir)
    {
        return m_CopyFunc.CopyCNCDataTo(szDesDir);
    }

    public void CopyZipDataTo(string szZipDir, string szDesDir)
    {
        m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
    }


    public string GetItemName()
    {
        return m_szDirname;
    }
    public List<PathPair> GetPathList()
    {
        return m_PathList;
    }
    private void InitPath()
    {
        m_szDirname = "ParameterExt";
        string szSrcPath = "";
        string szDesPath = "";

        szSrcPath = Paths.CncDir.SysRes + "\\PARAMEXT.PXT";
        szDesPath = m_szDirname + "\\PARAMEXT.PXT";
        // For example, the system resource file ends up as PARAMEXT.PXT inside the ParameterExt
        // folder of the backup root.
        m_PathList.Add(new PathPair(szSrcPath, szDesPath));
        // Common | CHT | CHS
        szSrcPath = Paths.Res.Maker.Common + "\\String\\ParamExt_COM.xml";
        szDesPath = m_szDirname + "\\ParamExt_COM.xml";
        m_PathList.Add(new PathPair(szSrcPath, szDesPath));

        szSrcPath = Paths.Res.Maker.CHT + "\\String\\ParamExt_CHT.xml";
        szDesPath = m_szDirname + "\\ParamExt_CHT.xml";
        m_PathList.Add(new PathPair(szSrcPath, szDesPath));

        szSrcPath = Paths.Res.Maker.CHS + "\\String\\ParamExt_CHS.xml";
        szDesPath = m_szDirname + "\\ParamExt_CHS.xml";
        m_PathList.Add(new PathPair(szSrcPath, szDesPath));

        szSrcPath = Paths.Res.Maker.Common + "\\String\\ParamExt_Rbit_COM.xml";
        szDesPath = m_szDirname + "\\ParamExt_Rbit_COM.xml";
        m_PathList.Add(new PathPair(szSrcPath, szDesPath));

        szSrcPath = Paths.Res.Maker.CHT + "\\String\\ParamExt_Rbit_CHT.xml";
        szDesPath = m_szDirname + "\\ParamExt_Rbit_CHT.xml";
        m_PathList.Add(new PathPair(szSrcPath, szDesPath));

        szSrcPath = Paths.Res.Maker.CHS + "\\String\\ParamExt_Rbit_CHS.xml";
        szDesPath = m_szDirname + "\\ParamExt_Rbit_CHS.xml";
        m_PathList.Add(new PathPair(szSrcPath, szDesPath));
    }
    private void InitCopyFunc()
    {
        // In TCP mode a different copier class works over the same path list; the choice is made
        // once, at construction.
        if (Calleno.OpenCNC.OcApiTCP.IsTCPMode())
        {
            m_CopyFunc = new CommonDipoleCopy(m_PathList);
        }
        else
        {
            m_CopyFunc = new CommonCopy(m_PathList);
        }
        
    }
    }



    

}
