namespace SYMERIX.OpenInstaller.XmlConfiguration
{
    // The member names are the attribute values of OpenInstallerConfigurationFile.xml, matched by
    // EnumEx.Parse, so they are spelled exactly as the writers of the file spell them.

    /// <summary> The child lists of an Install element. </summary>
    public enum EXmlInstallContent
    {
        File,
        BatchFile,
        ComFile,
        Directory
    }

    /// <summary> The child lists of a WindowsRegistry element. </summary>
    public enum EXmlWindowsRegistryContent
    {
        RegValue
    }

    /// <summary> The right attribute of a File: whether an existing destination is replaced. </summary>
    public enum EFileRight
    {
        ReplaceIt,
        NotReplaceIt
    }

    /// <summary> The execute attribute of a BatchFile. </summary>
    public enum EBatchExecuteTime
    {
        None
    }

    /// <summary> The action attribute of a RegValue. </summary>
    public enum ERegValueAction
    {
        SetValue,
        DelValue,
        DelKey
    }

    /// <summary> The key attribute of a RegValue: the registry root. </summary>
    public enum ERegRootKeys
    {
        HKEY_CLASSES_ROOT,
        HKEY_CURRENT_USER,
        HKEY_LOCAL_MACHINE,
        HKEY_USERS
    }

    /// <summary> The type attribute of a RegValue, as RegistryKey.GetType names the kinds. </summary>
    public enum ERegValueType
    {
        Binary,
        DWORD,
        String,
        MultiString
    }
}
