/*
 * Builds a four-part bilingual error report (a title from the status, the code, the code's
 * description and a fixed suggestion) and shows it in a message box. The two alias members of Code
 * share the text of the value they equal.
 */
namespace Calleno.MMICommon
{
  public class Err
  {
    public enum Code
    {
      RDUse = 0,                    // 提供研發人員協助排除問題的錯誤碼
      ImageWatchDog = 9901,         // 9901 - CNC登錄檔(Windows registry)遺失
      UnKnown = 9990,               // 未知的錯誤
      /// <summary>
      /// Equal to 9901, so reports show 9901 with the registry-lost description.
      /// </summary>
      MMI_Interface_Start_Failed = ImageWatchDog, // the watchdog key that the start checks is missing
      /// <summary>
      /// Equal to 0, so the caller's DebugCode text is shown instead of a number.
      /// </summary>
      MMI_WithError_Now_Step = RDUse,             // the start step reached is shown as the code
    }

    public enum Status
    {
      UnKnown = 0,          // 未知的錯誤
      InitializingCNC,      // 初始化CNC時所發生的錯誤
      WARNING,              // 警告: the program goes on
    }

    /// <summary>
    /// For RDUse and its alias, DebugCode is printed as given; any other code is printed as a
    /// number zero-padded to four digits.
    /// </summary>
    public static void Show(Status ErrStatus, Code ErrCode, string DebugCode) 
    {
      string szErrMsg;
      szErrMsg = string.Format("錯誤(Error) : {0}\r\n"
                             + "錯誤碼(ErrorCode) : {1}\r\n"
                             + "錯誤碼說明(Description) : {2}\r\n"
                             + "錯誤建議(Suggestion) : {3}",
                               GetTitleFromErrorStatus( ErrStatus ),
                              (ErrCode == Code.RDUse)? DebugCode:((int)ErrCode).ToString("D4"),
                               GetErrorSummaryFromErrorCode( ErrCode ),
                               GetSuggestion() );

      ShowMessageBox.Show(szErrMsg, "錯誤回報(ErrorReport)");
    }

    private static string GetTitleFromErrorStatus(Status status)
    {
      switch (status)
      {
        case Status.UnKnown: return "未知的錯誤(Unknown error)";
        case Status.InitializingCNC: return "CNC初始化錯誤(An error occurred while initializing CNC)";
        case Status.WARNING: return "警告(Warning)";
        default: return ""; 
      }
    }

    private static string GetErrorSummaryFromErrorCode(Code code)
    {
      switch (code)
      {
        case Code.RDUse: return "提供研發人員協助排除問題的錯誤碼(Error code for R&D engineer)";
        case Code.ImageWatchDog: return "Windows 登錄檔遺失(Windows registry lost)";
        case Code.UnKnown: return "未知的錯誤(Unknown error)";
        default: return "";
      }
    }

    private static string GetSuggestion()
    {
      return "請連絡供應商處理, 並提供錯誤碼(Please contact the vendor, and provide the error code)";
    }
  }
}
