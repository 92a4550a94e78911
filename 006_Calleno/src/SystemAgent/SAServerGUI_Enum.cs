namespace SystemAgent
{
    /// <summary>
    /// 操作模式
    /// </summary>
    public enum EOperation
    {
        NULL = -1,
        MAIN = 0,
        INFO,
        SYSTEM_BACKUP,
        SYSTEM_RESTORE,
        SOFTWARE_INSTALL, 
        SOFTWARE_REINSTALL,
        IMAGE_UPGRADE,
        OCRES_REMOVE,
        PRDMMIRES_REMOVE,
        SET_LCD,
        FORMAT_DISKA,
        AB_RESTORE,
        /// <summary>
        /// MAX_OPERATION_MODE equals the count of real modes (12), since NULL is -1 and MAIN starts
        /// at 0; keep it last.
        /// </summary>
        MAX_OPERATION_MODE,
    };

    /// <summary>
    /// 選單列表頁面
    /// </summary>
    public enum EPageId
    {
        NULL = -1,
        MAIN = 0,
        INFO,
        SELECT_BACKUP,
        SELECT_RESTORE,
        SELECT_INSTALL,
        SYSTEM_FUNCTION,
        SYSTEM_BACKUP,
        SYSTEM_RESTORE,
        AB_RESTORE,
        FILE_DIALOG,
        CONFIRM,
        SET_LCD,
        FORMAT_CONFIRM,
        DOUBLE_CONFIRM, 
        FINISH,
        INSTALL_FINISH = FINISH, LIVE_UPDATE_FINISH = FINISH,   // the names OperationReInstall uses for the finish page
        /// <summary>
        /// MAX_PAGEID counts the pages from MAIN (15); new pages go before it.
        /// </summary>
        MAX_PAGEID,
    };

    /// <summary>
    /// 選單頁面備份選項
    /// </summary>
    public enum ESelectBackup
    {
        BACKUP_INTERNAL = 0,
        BACKUP_EXTERNAL,
        MAX_BACKUPSELECT,
    };

    /// <summary>
    /// 選單頁面還原選項
    /// </summary>
    public enum ESelectRestore
    {
        RESTORE_DISKC = 0,
        RESTORE_DISKA,
        RESTORE_FILE,
        RESTORE_REINSTALLSOFTWARE,
        /// <summary>
        /// Used as the number of restore choices (4); adding a choice before it raises the count
        /// automatically.
        /// </summary>
        MAX_RESTORESELECT,
        // The names PageSR (DiskC, DiskA, external file) and PageABRestore (DiskC OCRes, reinstall) give the same choices.
        RESTORE_DISK_C = RESTORE_DISKC, RESTORE_DISK_A = RESTORE_DISKA, RESTORE_EXTERNAL = RESTORE_FILE,
        RESTORE_DISKC_OCRES = RESTORE_FILE, RESOTRE_BACKUPSOFTWARE = RESTORE_REINSTALLSOFTWARE,
    };

    /// <summary>
    /// 解析度列表
    /// </summary>
    public enum ELcdDpi
    {
        LCD_1024x768 = 0,
        LCD_800x600,
        LCD_800x480,
        /// <summary>
        /// Must stay last so it equals the number of resolutions, 3.
        /// </summary>
        MAX_LCDCOUNT, //resolution count
        E1024x768 = LCD_1024x768, E800x600 = LCD_800x600, E800x480 = LCD_800x480,   // PageSetLcd's names
    };

    /// <summary>
    /// 系統功能列表
    /// </summary>
    public enum ESysFunc
    {
        RM_OCRES = 0,
        RM_PRDMMIRES,
        SET_LCD,
        FORMAT_DISKA,
        /// <summary>
        /// Must stay last so it equals the number of system functions, 4.
        /// </summary>
        MAX_SYSFUNC,
    };
}
