/*
 * Wraps CNC kernel parameters, PLC registers and state words in static queries for the operator
 * interface, and manages serial servo drives on the axes. On first use, Machine's static fields
 * build Param (a parameter snapshot with change trackers), SerialServo (a vendor query per port,
 * plus port lists) and six Spindle objects. Its static constructor then derives model, machine and
 * option flags. Most values are read once, and Machine.Refresh re-reads the ones that can change.
 * SerialServo.Initialize starts a UI timer whose tick either launches a thread that syncs Kp and
 * spindle home offsets and builds caches, or, for servo type 103, gathers per-axis vendor data.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Calleno.OpenCNC;
using Calleno.MMICommon.ServoCacheData;
using ECncStatus = Calleno.OpenCNC.Cnc.ECncStatus;
using ECncMode = Calleno.OpenCNC.Cnc.ECncMode;
using ServoVendorID = Calleno.OpenCNC.SerialServoEnum.Vendor;
using EVendorID = Calleno.OpenCNC.SerialServoEnum.EVendorID;
using EProtocol = Calleno.OpenCNC.SerialServoEnum.EProtocol;
using EParamStatus = Calleno.OpenCNC.SerialServoEnum.EParamStatus;
using StandlizeType = Calleno.OpenCNC.SerialServoEnum.StandlizeType;

namespace Calleno.MMICommon
{
	#region "Machine"
	/// <summary>
	/// Machine's own members are all static, and its nested classes share the parameter snapshot
	/// held in Param and the servo tables held in SerialServo. The static field initializers
	/// (spindle array, Param, SerialServo, timer) run before the static constructor body. So the
	/// Param instance and the first servo vendor query finish before any flag below is set.
	/// </summary>
	public class Machine
	{
		/// <summary>
		/// Values of parameter 3217 (Param.KeyboardType) that the code tests by name.
		/// </summary>
		public enum KeyboardTypeName { ALM_KEYBOARD = 14 }
		#region "Define"
		/// <summary>
		/// 伺服/主軸馬達溫度警告值
		/// </summary>
		public const uint TEMPERATURE_ALARM_ISSUE = 80;
		/// <summary>
		/// 伺服/主軸馬達警告狀態解除值
		/// </summary>
		public const uint TEMPERATURE_ALARM_CANCEL = 75;
		/// <summary>
		/// Number of axis slots. It is the length of most per-axis parameter reads in Param and the
		/// bound of every axis loop here. Axis uses 0-based indices 0..15, while many SerialServo
		/// methods take 1-based axis numbers 1..16.
		/// </summary>
		public const int MAX_SerialAxesNum = 16;
		/// <summary>
		/// Workpiece limit for the smaller models (see GetMaxWorkPieceNum). Param also uses it as
		/// the length of the screw/motor teeth read, which is two parameters for each of the 16
		/// axes.
		/// </summary>
		private const int LIMIT_WORKPIECE_NUM = 32;
		/// <summary>
		/// Default workpiece limit. It is also the divisor that splits an axis name code into
		/// letter and workpiece: 302 / 100 = 3 (Z) and 302 % 100 = 2, giving Z2.
		/// </summary>
		private const int DEF_WORKPIECE_NUM = 100;
		/// <summary>
		/// Returned by lookups that find nothing. It also marks a servo Kp or home offset that
		/// could not be read.
		/// </summary>
		public const int NOT_EXIST = -1;

		#endregion "Define"

		#region "Property"
		public static string CncModel;
		public static string CncMachine;
		/// <summary>
		/// Series flags, derived from exact matches on the model string in the static constructor.
		/// </summary>
		public static bool is3Series, is6Series, is11Series, is21Series;
		public static bool isEHMC;
		public static bool isNewMMI;
		public static bool isGG;
		public static bool isMill;
		public static bool isLathe;
		public static bool isCARV;
		public static bool isWood;
		public static bool is5KeyFenu;
		public static bool is8KeyFenu;
		public static bool is3AKeyborad;
		public static bool MPGShiftUsable;
		public static bool isSerialServo, isHHB, isNoSpindleAxis, isEnableAxesGroup;
		public static bool isEnable5Axes, isEnablePlugIn, isEnableSerialPLCAxis, isEnableRotTurrent, isEnableECam;
		/// <summary>
		/// Exact model matches, kept private; only the series flags and the options derived from
		/// them are public.
		/// </summary>
		private static bool isModelNotDefine, is3A, is3B, is3S, is6A, is6B, is6D, is11A, is11B, is21A, is21B, is21A_H, is21B_H;
		private static bool is80SC, is60WA;
		/// <summary>
		/// Workpiece count limit, chosen once at startup: 32 for the smaller models, otherwise 100.
		/// </summary>
		public static int CncWorkPieceNum;
		public static bool isAxesGroupNumLimit;

		#endregion "Property"

		#region "Constructor"
		/// <summary>
		/// Runs once, after Machine's static field initializers. Model and machine strings are
		/// compared exactly and case-sensitively, so an unlisted model leaves every series flag
		/// false. Later assignments read earlier ones, so the order of these steps has to be kept.
		/// </summary>
		static Machine()
		{
			//Cnc 6000 Model 設定
			CncModel = Cnc.OptionProtect.Model;
			CncMachine = Cnc.OptionProtect.Machine;
			// Null and empty both count as undefined. GetAxesGroupNumLimit treats an undefined
			// model like the small series.
			isModelNotDefine = (CncModel == "" || CncModel == null);
			is3A = (CncModel == "3A");
			is3B = (CncModel == "3B");
			is3S = (CncModel == "3S");
			is6A = (CncModel == "6A");
			is6B = (CncModel == "6B");
			is6D = (CncModel == "6D");
			is11A = (CncModel == "11A");
			is11B = (CncModel == "11B");
			is21A = (CncModel == "21A");
			is21B = (CncModel == "21B");
			is21A_H = (CncModel == "21A-H");
			is21B_H = (CncModel == "21B-H");
            // These two need both strings to match. For example, model "80S" only counts when the
            // machine string is "CARV".
            is80SC = CncModel == "80S" && CncMachine == "CARV";
            is60WA = CncModel == "60A" && CncMachine == "Wood";

			is3Series = (is3A || is3B || is3S);
			is6Series = (is6A || is6B || is6D);
			is11Series = (is11A || is11B);
			is21Series = (is21A || is21B || is21A_H || is21B_H);
            // Either the model "EHMC" or the machine "eHMC" sets this; the two strings differ in
            // case.
            isEHMC = CncModel == "EHMC" || Cnc.OptionProtect.Machine == "eHMC";
            // True for any known series, for eHMC, or for the two model/machine pairs above. All
            // of those must be set before this line.
            isNewMMI = is3Series || is6Series || is11Series || is21Series || isEHMC || is80SC || is60WA;

			isGG = (Cnc.OptionProtect.Machine == "GlassGrind");
			isMill = (Cnc.OptionProtect.Machine == "Mill");
			isLathe = (Cnc.OptionProtect.Machine == "Lathe");
			isCARV = (Cnc.OptionProtect.Machine == "CARV");
			isWood = (Cnc.OptionProtect.Machine == "Wood");

			// Parameter 3205 picks the soft-key layout: 0 gives five keys and 1 gives eight. Any
			// other value leaves both flags false.
			is5KeyFenu = (Machine.Param.FenuType == 0) ? true : false;
			is8KeyFenu = (Machine.Param.FenuType == 1) ? true : false;
			// Parameter 3217 equal to 13 marks this keyboard.
			is3AKeyborad = (Machine.Param.KeyboardType == 13) ? true : false;

			// MPG shift needs a mill or glass-grind machine, and no axis may be assigned to more
			// than one axes group (see Param.isAxisOnlyExistInOnAxesGroup).
			MPGShiftUsable = ((isMill || isGG) && Machine.Param.isAxisOnlyExistInOnAxesGroup());

			isSerialServo = Machine.Param.isSerialServo();
			isNoSpindleAxis = Machine.Param.isNoSpindleAxis();
			isEnableAxesGroup = Machine.Param.isEnableAxesGroup();
			// Enabled when option function 41 or 42 reports 1.
			isEnable5Axes = (Cnc.OptionProtect.isFunctionEnabled(41) == 1 || Cnc.OptionProtect.isFunctionEnabled(42) == 1);
			isEnablePlugIn = (Cnc.OptionProtect.isFunctionEnabled(13) == 1);
			// The next three flags read isSerialServo and isEHMC, so they must come after them.
			isEnableSerialPLCAxis = (isSerialServo && (isEHMC || is21Series));
			isEnableRotTurrent = (isSerialServo && !isEHMC);
			isEnableECam = isEHMC;
			isHHB = Platform.isHHB;
			// Both helpers read the series flags set above, so they have to run after them.
			CncWorkPieceNum = GetMaxWorkPieceNum();
			isAxesGroupNumLimit = GetAxesGroupNumLimit();
			// Fills the six Spindle slots, indexed 0..5, that AxesGroup.ActiveSpindle reaches
			// through GetSpindle.
			for (int i = 0; i < Spindle.Num; ++i)
			{
				m_Spindle[i] = new Spindle(i);
			}
		}

		#endregion "Constructor"

		#region "Public Method"
		/// <summary>
		/// 取得產品型號與商標
		/// </summary>
		public static string GetModelAliasName()
		{
			// E.g. "6A" → "CALLENO 6A" and "S" → "CALLENO SUPER". Null or empty gives "Not Define"
			// without the prefix.
			string ModelAliasName = CncModel;
			if (ModelAliasName == null || ModelAliasName == "")
			{
				ModelAliasName = "Not Define";
				return ModelAliasName;
			}

			if (ModelAliasName == "S") ModelAliasName = "SUPER";
			ModelAliasName = "CALLENO " + ModelAliasName;
			return ModelAliasName;
		}

		/// <summary>
		/// Param.Refresh must run first, because Axis.Refresh recounts axes from the AxisType array
		/// that Param.Refresh reloads.
		/// </summary>
		public static void Refresh()
		{
			Param.Refresh();
			Axis.Refresh();
		}

		/// <summary>
		/// True when the name exactly matches the main or the currently running program reported by
		/// Cnc.State for argument 1, or the program open in the editor. C# string equality is
		/// ordinal and case-sensitive.
		/// </summary>
		public static bool isFileInUse(string szFileName)
		{
			if (szFileName == Cnc.State.MainProgram(1) ||
				szFileName == Cnc.State.CurrentExeProgram(1) ||
				szFileName == Cnc.EditProgramName)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// R900 above zero means adjustment has started. isAdjustEnd tests for exactly zero, so a
		/// negative value makes both methods return false.
		/// </summary>
		public static bool isAdjustStart()
		{
			if (Cnc.PLC.RRegister[900] > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public static bool isAdjustEnd()
		{
			if (Cnc.PLC.RRegister[900] == 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion "Public Method"

		#region "Private Method"
		/// <summary>
		/// Models EZ2, EZ3 and EZ4, the 3 and 6 series, and an undefined model limit the axes group
		/// count; every other model does not.
		/// </summary>
		private static bool GetAxesGroupNumLimit()
		{
			if (CncModel == "EZ2" || CncModel == "EZ3" || CncModel == "EZ4"
				|| is3Series || is6Series || isModelNotDefine)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Six slots, matching Spindle.Num. The static constructor fills them, so entries are null
		/// until it has run.
		/// </summary>
		private static Spindle[] m_Spindle = new Spindle[6];
		/// <summary>
		/// Creating this instance runs Param's instance constructor, which sets up the Kp and
		/// spindle home offset trackers and calls Refresh once.
		/// </summary>
		private static Param m_Param = new Param();
		/// <summary>
		/// Creating this instance runs the SerialServo constructor, which queries each mapped port
		/// for its drive vendor and builds the spindle and axis lists.
		/// </summary>
		private static SerialServo m_SerialServo = new SerialServo();
		/// <summary>
		/// A WinForms timer, so Tick runs on the UI thread. SerialServo.Initialize attaches the
		/// handler and enables the timer, and the handler turns it off once its work has started.
		/// The interval is never set here, so it keeps the library default.
		/// </summary>
		private static System.Windows.Forms.Timer m_BackgndTmr = new System.Windows.Forms.Timer();
		/// <summary>
		/// Created and started at most once by the timer tick. It stays non-null afterwards, which
		/// blocks a second start.
		/// </summary>
		private static Thread m_InitCacheSystemThread = null;

		/// <summary>
		/// Model "21A" on a lathe gives 32, while "21A" on a mill gives 100.
		/// </summary>
		private static int GetMaxWorkPieceNum()
		{
            if (is3Series || is6Series || isEHMC ||
                (CncModel == "21A" && isLathe))
			{
				return LIMIT_WORKPIECE_NUM;
			}
			else
			{
				return DEF_WORKPIECE_NUM;
			}
		}
		/// <summary>
		/// There is no bounds check: the ID must be 0..5, or the array access throws.
		/// </summary>
		private static Spindle GetSpindle(int nSpindleID)
		{
			return m_Spindle[nSpindleID];
		}

		#endregion "Private Method"

		#region "SubClass"

		#region "Class KeyBoard"
		public class KeyBoard
		{
			#region "Constructor"
			public KeyBoard()
			{

			}
			#endregion "Constructor"

			/// <summary>
			/// Process-wide singleton: the constructor is private, and GetFastKey creates the one
			/// instance on first use and returns it afterwards.
			/// </summary>
			public class FastKey
			{
				#region "Constructor"
				private FastKey()
				{
					// m_bEnabled is static, so this initial value from MMIConfig is taken only
					// once, when the singleton is first built.
					m_bEnabled = MMIConfig.FastKeyEnable;
				}
				#endregion "Constructor"

				#region "Property"
				public bool isEnabled
				{
					get
					{
						return m_bEnabled;
					}
				}
				#endregion "Property"

				#region "Public Method"

				/// <summary>
				/// 取得FastKey
				/// </summary>
				public static FastKey GetFastKey()
				{
					if (m_fastKey == null)
					{
						m_fastKey = new FastKey();
					}

					return m_fastKey;
				}
				/// <summary>
				/// Disable and Enable only flip the shared flag, and both always return true.
				/// </summary>
				public bool Disable()
				{
					m_bEnabled = false;
					return true;
				}
				public bool Enable()
				{
					m_bEnabled = true;
					return true;
				}
				/// <summary>
				/// Casts the WinForms key code to Machine.Keys and accepts the eleven keys listed
				/// below. Reset (233) and any other code return false.
				/// </summary>
				public bool isMMIHotKeys(System.Windows.Forms.Keys nKeyCode)
				{
					switch ((Machine.Keys)nKeyCode)
					{
						case Machine.Keys.Offset:
						case Machine.Keys.Position:
						case Machine.Keys.Program:
						case Machine.Keys.GraphTeach:
						case Machine.Keys.Monitor:
						case Machine.Keys.Help:
						case Machine.Keys.Alarm:
						case Machine.Keys.Guidence:
						case Machine.Keys.Diagnosis:
						case Machine.Keys.Parameter:
						case Machine.Keys.Table:
							{
								return true;
							}
						default:
							{
								return false;
							}
					}
				}
				#endregion "Public Method"

				#region "Private Member Function"
				/// <summary>
				/// Both fields are static, so every reference to the singleton shares the enabled
				/// flag.
				/// </summary>
				private static FastKey m_fastKey = null;
				private static bool m_bEnabled = false;
				#endregion "Private Member Function"
			}
		}
		#endregion "Class KeyBoard"

		#region "Class State"
		public class State
		{
			#region "Constructor"
			public State()
			{
			}
			#endregion "Constructor"

			#region "Property"
			/// <summary>
			/// True when state word 76 equals 71. AxesGroup.Feedrate and Limit use this to choose
			/// their formatting and the inch conversion.
			/// </summary>
			public static bool isSI_Unit
			{
				get
				{
					return Cnc.State[76] == 71 ? true : false;
				}
			}
			#endregion "Property"

			#region "Internal Method"
			/// <summary>
			/// Decimal places of linear-axis values, from state word 12. AxesGroup.Feedrate divides
			/// register values by 10 to this power.
			/// </summary>
			internal static int DecPtForLinearAxis
			{
				get
				{
					return Cnc.State[12];
				}
			}
			#endregion "Internal Method"
		}
		#endregion "Class State"

		#region "Class UnitMode"
		public class UnitMode
		{
			#region "Enum Mode"
			public enum Mode
			{
				Metric = 0,
				Inch = 1
			};
			#endregion "Enum Mode"

			#region "Constructor"
			public UnitMode()
			{
			}
			#endregion "Constructor"

			#region "Property"
			/// <summary>
			/// Reads state word 13: zero means metric, and any other value means inch.
			/// </summary>
			public static Mode SystemUnitMode
			{
				get
				{
					if (Cnc.State[13] == 0) return Mode.Metric;
					return Mode.Inch;
				}
				// Setting the current mode does nothing. Otherwise the setter waits 500 ms and
				// runs the matching G code as an NC block, so the calling thread blocks for at
				// least that long.
				set
				{
					if (value == SystemUnitMode) return;
					Thread.Sleep(500);
					Cnc.ExecuteBlocks(GetNcCode(value));
				}
			}
			#endregion "Property"

			#region "Public Method"
			/// <summary>
			/// ControlType (parameter 3201) selects the code set: 0, 1, or 4 and above give
			/// G71/G70, while 2 and 3 give G21/G20. For example, ControlType 2 with Mode.Inch
			/// returns "G20". An undefined Mode value returns an empty string.
			/// </summary>
			public static string GetNcCode(Mode unitMode)
			{
				switch (unitMode)
				{
					case Mode.Metric:
						{
							if (Param.ControlType <= 1 || Param.ControlType >= 4)
							{
								return "G71";
							}
							else
							{
								return "G21";
							}
						}
					case Mode.Inch:
						{
							if (Param.ControlType <= 1 || Param.ControlType >= 4)
							{
								return "G70";
							}
							else
							{
								return "G20";
							}
						}
					default:
						{
							return "";
						}
				}
			}
			#endregion "Public Method"
		}
		#endregion "Class UnitMode"

		#region "Class Status"
		public class Status
		{
			#region "Property"
			/// <summary>
			/// Relies on the order of ECncStatus: any status after Ready counts as busy.
			/// </summary>
			public static bool isBusy
			{
				get
				{
					if (Cnc.State.CncStatus > ECncStatus.Ready)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			public static bool isNotBusy
			{
				get
				{
					return !isBusy;
				}
			}
			public static bool isReady
			{
				get
				{
					if (Cnc.State.CncStatus == ECncStatus.Ready)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			/// <summary>
			/// Only Off counts here, so this is not the negation of isReady; a busy CNC is neither
			/// ready nor not-ready.
			/// </summary>
			public static bool isNotReady
			{
				get
				{
					if (Cnc.State.CncStatus == ECncStatus.Off)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			public static bool isCycleStart
			{
				get
				{
					if (Cnc.State.CncStatus == ECncStatus.CycleStart)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			public static bool isFeedHold
			{
				get
				{
					if (Cnc.State.CncStatus == ECncStatus.FeedHold)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			public static bool isBStop
			{
				get
				{
					if (Cnc.State.CncStatus == ECncStatus.BStop)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			public static bool isCycleStartOrFeedHold
			{
				get
				{
					ECncStatus status = Cnc.State.CncStatus;
					if (status == ECncStatus.CycleStart || status == ECncStatus.FeedHold)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
			/// <summary>
			/// Adjustment is refused in MDI, Auto and ProgramEdit modes and allowed in every other
			/// mode.
			/// </summary>
			public static bool isModeAllowAdjusting
			{
				get
				{
					if (Cnc.State.CncMode == ECncMode.MDI ||
						Cnc.State.CncMode == ECncMode.Auto ||
						Cnc.State.CncMode == ECncMode.ProgramEdit)
					{
						return false;
					}
					return true;
				}
			}

			#endregion "Property"
		}
		#endregion "Class Status"

		#region "Class Param"
		/// <summary>
		/// Static snapshot of CNC parameters. The static constructor reads fixed values and
		/// per-axis arrays once. The instance constructor, run by Machine's field initializer, sets
		/// up change trackers and calls Refresh, which re-reads the values that can change while
		/// running.
		/// </summary>
		public class Param
		{
			#region "Public Delegate"
			public delegate void LanguageChange();
			#endregion "Public Delegate"

			#region "Public Event"
			/// <summary>
			/// Raised by Refresh when parameter 3209 differs from the cached Language, after
			/// ResMap.Locale has already been switched.
			/// </summary>
			public static event LanguageChange DoLanguageChange;

			#endregion "Public Event"

			#region "Constructor"
			/// <summary>
			/// PrTouchType must be created before checkTouchEnable, because TouchType reads its
			/// value. Each array below starts at the first of a consecutive parameter block, with
			/// one parameter per axis or spindle.
			/// </summary>
			static Param()
			{
				PrInterplationTick = new Pr(3203);
				PrDisk2_ID = new Pr(3219);
				PrScrResolution = new Pr(3227);
				PrToolMgr = new Pr(3228);
				PrSetToolLength = new Pr(3230);
				PrTouchType = new Pr(3251);
				// For example, AxisCorrespond holds parameters 21..36 for axes 0..15. SerialServo
				// uses each value as that axis's port number, and 0 means the axis has no port.
				AxisCorrespond = new ArrayWrapper<int>(GetAxisArray(21, MAX_SerialAxesNum));
				MotionReverse = new ArrayWrapper<int>(GetAxisArray(41, MAX_SerialAxesNum));
				SensorResolution = new ArrayWrapper<int>(GetAxisArray(61, MAX_SerialAxesNum));
				FeedbackMultiple = new ArrayWrapper<int>(GetAxisArray(81, MAX_SerialAxesNum));
				// Reads 32 parameters starting at 121, two per axis: screw teeth at 121+2i and
				// motor teeth at 122+2i, the way Axis.ScrewTeeth and MotorTeeth index them.
				ScrewTeeth = new ArrayWrapper<int>(GetAxisArray(121, LIMIT_WORKPIECE_NUM));
				ScrewPitch = new ArrayWrapper<int>(GetAxisArray(161, MAX_SerialAxesNum));
				AxisKp = new ArrayWrapper<int>(GetAxisArray(181, MAX_SerialAxesNum));
				AbsoluteType = new ArrayWrapper<int>(GetAxisArray(201, MAX_SerialAxesNum));
				AxisType = new ArrayWrapper<int>(GetAxisArray(221, MAX_SerialAxesNum));
				isDiameterType = new ArrayWrapper<int>(GetAxisArray(281, MAX_SerialAxesNum));
				AxisName = new ArrayWrapper<int>(GetAxisArray(321, MAX_SerialAxesNum));
				// Each entry is a bit mask of axes groups: bit 0 for group 1, bit 1 for group 2,
				// and so on (see Axis.isBelongToAxisGroup).
				AxesGroupOfAxis = new ArrayWrapper<int>(GetAxisArray(701, MAX_SerialAxesNum));
				// AxisSpindle (from parameter 1621) holds the 1-based axis number driving each of
				// the six spindles. SpindleMotorType (from 1791) is zero where a spindle has no
				// motor.
				AxisSpindle = new ArrayWrapper<int>(GetAxisArray(1621, Spindle.Num));
				SpindleMotorType = new ArrayWrapper<int>(GetAxisArray(1791, Spindle.Num));

				isSaveToolData = (Cnc.Param[415] == 1) ? true : false;
				isStdDecType = (Cnc.Param[3241] == 0) ? true : false;
				// G95 feed mode applies when parameter 3836 is 2, or when it is 0 on a lathe
				// machine.
				isG95FeedMode = (Cnc.Param[3836] == 2 || (Cnc.Param[3836] == 0 && Cnc.OptionProtect.Machine == "Lathe")) ? true : false;

				isTouchEnable = checkTouchEnable();
				CtrlPrecision = Cnc.Param[17];
				NumOfAxesGroup = Cnc.Param[731];
				ControlType = Cnc.Param[3201];
				CS_Ver = Cnc.Param[3207];
				KeyboardType = Cnc.Param[3217];
				ServoType = Cnc.Param[9];
				FenuType = Cnc.Param[3205];

				// Seeds Language so that the first Refresh, from the instance constructor, sees no
				// change and raises no event.
				Language = Cnc.Param[3209];
				DoLanguageChange = null;
				// Sized here but filled by the instance constructor; CncKpChange_isChange and
				// SpdHomeOffset_isChange need that constructor to have run.
				CncKpPr = new Pr[16];
				SpdHomeOffsetPr = new Pr[6];
			}

			/// <summary>
			/// Machine's m_Param field runs this at startup. Tracker i watches parameter 181+i (the
			/// Kp of axis i+1), and spindle tracker i watches 1771+i. These match CNCPARAM_AXIS_KP
			/// and CNCPARAM_SPD_HOMEOFFSET in SerialServo.
			/// </summary>
			public Param()
			{
				for (int i = 0; i < MAX_SerialAxesNum; ++i)
				{
					CncKpPr[i] = new Pr(181 + i);
				}
				for (int i = 0; i < 6; ++i)
				{
					SpdHomeOffsetPr[i] = new Pr(1771 + i);
				}
				Refresh();
			}
			#endregion "Constructor"

			#region "Internal Member"
			/// <summary>
			/// Tracks one CNC parameter. nValue is updated only by the constructor and by isChange,
			/// so properties built on it show the value from the last poll.
			/// </summary>
			internal class Pr
			{
				internal Pr(int nPrNumber)
				{
					m_PrNum = nPrNumber;
					nValue = Cnc.Param[m_PrNum];
					m_PreValue = nValue;
				}
				internal int nValue;
				private int m_PrNum;
				private int m_PreValue;
				/// <summary>
				/// Re-reads the parameter and reports a change only once: after returning true, the
				/// new value becomes the baseline, so an immediate second call returns false.
				/// </summary>
				internal bool isChange()
				{
					nValue = Cnc.Param[m_PrNum];
					if (nValue != m_PreValue)
					{
						m_PreValue = nValue;
						return true;
					}
					else
					{
						return false;
					}
				}
			}

			#endregion "Internal Member"

			#region "Property"
			internal static Pr PrInterplationTick;
			internal static Pr PrDisk2_ID;
			internal static Pr PrScrResolution;
			internal static Pr PrToolMgr;
			internal static Pr PrSetToolLength;
			internal static Pr PrTouchType;

			/// <summary>
			/// Read once in the static constructor; Refresh reloads only AxisType and
			/// isDiameterType.
			/// </summary>
			public static readonly ArrayWrapper<int> AxisCorrespond;
			public static readonly ArrayWrapper<int> MotionReverse;
			public static readonly ArrayWrapper<int> SensorResolution;
			public static readonly ArrayWrapper<int> FeedbackMultiple;
			public static readonly ArrayWrapper<int> ScrewTeeth;
			public static readonly ArrayWrapper<int> ScrewPitch;
			public static readonly ArrayWrapper<int> AxisKp;
			public static readonly ArrayWrapper<int> AbsoluteType;
			public static readonly ArrayWrapper<int> AxisType;
			public static readonly ArrayWrapper<int> isDiameterType;
			public static readonly ArrayWrapper<int> AxisName;
			public static readonly ArrayWrapper<int> AxesGroupOfAxis;
			public static readonly ArrayWrapper<int> AxisSpindle;
			public static readonly ArrayWrapper<int> SpindleMotorType;
			/// <summary>
			/// 取得額外碟片編號
			/// </summary>
			public static int ExtDisk_ID;
			/// <summary>
			/// 取得系統管理視窗是否可見
			/// </summary>
			public static bool isSysMgrVisible;
			public static bool isSpindlePosDisplay;

			public static int InterplationTick
			{
				get
				{
					return PrInterplationTick.nValue;
				}
			}

			public static int Disk2_ID
			{
				get
				{
					return PrDisk2_ID.nValue;
				}
			}
			public static bool Disk2_ID_isChange()
			{
				return PrDisk2_ID.isChange();
			}
			public static int ScrResolution
			{
				get
				{
					return PrScrResolution.nValue;
				}
			}
			/// <summary>
			/// Parameter 3227: 0 uses the primary screen's working area, any value above 1 gives
			/// 1024, and 1 or a negative value gives 800.
			/// </summary>
			public static int ScrResolutionWidth
			{
				get
				{
					if (ScrResolution == 0)
					{
						return Screen.PrimaryScreen.WorkingArea.Width;
					}
					else if (ScrResolution > 1)
					{
						return 1024;
					}
					else
					{
						return 800;
					}
				}
			}
			/// <summary>
			/// Same cases as the width: the working area height for 0, 768 above 1, and 600
			/// otherwise.
			/// </summary>
			public static int ScrResolutionHeight
			{
				get
				{
					if (ScrResolution == 0)
					{
						return Screen.PrimaryScreen.WorkingArea.Height;
					}
					else if (ScrResolution > 1)
					{
						return 768;
					}
					else
					{
						return 600;
					}
				}
			}
			public static bool ScrResolution_isChange()
			{
				return PrScrResolution.isChange();
			}
			public static int ToolMgr
			{
				get
				{
					return PrToolMgr.nValue;
				}
			}
			public static bool ToolMgr_isChange()
			{
				return PrToolMgr.isChange();
			}
			public static int SetToolLength
			{
				get
				{
					return PrSetToolLength.nValue;
				}
			}
			public static bool SetToolLength_isChange()
			{
				return PrSetToolLength.isChange();
			}
			/// <summary>
			/// Polls the sixteen Kp trackers in order and returns the 1-based axis of the first
			/// changed one, or -1 when none changed. Trackers after that one are not polled, so
			/// their changes stay pending and are returned by later calls.
			/// </summary>
			public static int CncKpChange_isChange()
			{
				int i = 0;
				for (i = 0; i < 16; i++)
				{
					if (CncKpPr[i].isChange())
					{
						return i + 1;
					}
				}
				return NOT_EXIST;
			}
			/// <summary>
			/// Same scheme for the six spindle home offset trackers (parameters 1771..1776);
			/// returns a 1-based spindle number or -1.
			/// </summary>
			public static int SpdHomeOffset_isChange()
			{
				int i = 0;
				for (i = 0; i < 6; ++i)
				{
					if (SpdHomeOffsetPr[i].isChange())
					{
						return i + 1;
					}
				}
				return NOT_EXIST;
			}
			public static int TouchType
			{
				get
				{
					return PrTouchType.nValue;
				}
			}

			public static bool TouchType_isChange()
			{
				return PrTouchType.isChange();
			}
			public static bool isToolMgrEnable;
			public static bool isSetWorkPieceCoordVisible;
			public static bool isSetToolLengthEnable;
			public static int WearCompMax;
			public static readonly bool isSaveToolData;
			public static readonly bool isStdDecType;
			public static readonly bool isG95FeedMode;
			public static bool isTouchEnable;
			public static readonly int CtrlPrecision;
			public static readonly int NumOfAxesGroup;
			public static readonly int ControlType;
			public static readonly int CS_Ver;
			public static readonly int KeyboardType;
			internal static readonly int ServoType;
			internal static readonly int FenuType;
			public static int Language;
			private static Param.Pr[] CncKpPr;
			private static Param.Pr[] SpdHomeOffsetPr;

			#endregion "Property"

			#region "Public Method"
			/// <summary>
			/// Re-reads the changeable values. The array resets swap the wrapped arrays, so readers
			/// going through the wrappers see the new data. On a language change, ResMap.Locale is
			/// set before DoLanguageChange fires, so handlers already look up text in the new
			/// language.
			/// </summary>
			public static void Refresh()
			{
				ExtDisk_ID = Cnc.Param[3213];
				AxisType.Reset(GetAxisArray(221, 16));
				isDiameterType.Reset(GetAxisArray(281, 16));
				isSysMgrVisible = (Cnc.Param[3223] == 1) ? true : false;
				isSpindlePosDisplay = (Cnc.Param[3224] == 1) ? true : false;
				isToolMgrEnable = (Cnc.Param[3228] == 1) ? true : false;
				// These two flags are true when their parameter is 0, unlike the flags above.
				isSetWorkPieceCoordVisible = (Cnc.Param[3229] == 0) ? true : false;
				isSetToolLengthEnable = (Cnc.Param[3230] == 0) ? true : false;
				WearCompMax = Cnc.Param[3245];
				int language = Cnc.Param[3209];
				if (Language != language)
				{
					Language = language;
					ResMap.Locale = language;
					RaiseLanguageChange();
				}
			}
			/// <summary>
			/// Opens, with write access, the registry subkey named after the given 3201 value and
			/// splits its ParamDef value on single spaces, so repeated spaces give empty entries.
			/// Returns null when the key is absent.
			/// </summary>
			public static string[] GetCoordParamPinNames(int n3201Value)
			{
				RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\CALLENO\\OpenCNC\\CNC\\Parameter\\" + n3201Value.ToString(), true);
				if (regKey != null)
				{
					string[] strRetVal = regKey.GetValue("ParamDef").ToString().Split(new Char[] { ' ' });
					return strRetVal;
				}
				return null;
			}
			#endregion "Public Method"

			#region "Internal Method"
			/// <summary>
			/// Touch is enabled for TouchType 1 or 2 on ARM and 1 to 4 on x86; any other platform
			/// or value gives false. The static constructor computes it once, so later changes to
			/// parameter 3251 don't update isTouchEnable.
			/// </summary>
			internal static bool checkTouchEnable()
			{
				if (Platform.isARM && TouchType >= 1 && TouchType <= 2)
				{
					return true;
				}
				else if (Platform.isX86 && TouchType >= 1 && TouchType <= 4)
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// True only when all six spindle motor types are zero or below.
			/// </summary>
			internal static bool isNoSpindleAxis()
			{
				for (int i = 0; i < Spindle.Num; ++i)
				{
					if (SpindleMotorType[i] > 0)
					{
						return false;
					}
				}
				return true;
			}
			/// <summary>
			/// Servo type (parameter 9) from 101 to 109 marks a serial servo. SerialServo.Protocol
			/// further tells 102 and 103 apart.
			/// </summary>
			internal static bool isSerialServo()
			{
				if (Machine.Param.ServoType > 100 && Machine.Param.ServoType < 110)
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Reads nLengthToRead consecutive parameters starting at nFirst. For example, (221,
			/// 16) gives parameters 221..236 for axes 0..15.
			/// </summary>
			internal static int[] GetAxisArray(int nFirst, int nLengthToRead)
			{
				int[] value = new int[nLengthToRead];
				for (int i = 0; i < nLengthToRead; ++i)
				{
					value[i] = Cnc.Param[nFirst + i];
				}
				return value;
			}

			/// <summary>
			/// Needs more than one configured group and at least one axis that has a port and a
			/// group mask above 1, that is, some bit beyond group 1 set.
			/// </summary>
			internal static bool isEnableAxesGroup()
			{
				if (NumOfAxesGroup > 1)
				{
					for (int i = 0; i < 16; ++i)
					{
						if (AxesGroupOfAxis[i] > 1 && AxisCorrespond[i] > 0)
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// nVal &amp; (nVal - 1) clears the lowest set bit, so the result is non-zero only when
			/// the mask names two or more groups. For example, 3 &amp; 2 = 2 fails, while 4 &amp; 3
			/// = 0 passes. Zero and negative masks are skipped.
			/// </summary>
			internal static bool isAxisOnlyExistInOnAxesGroup()
			{
				for (int i = 0; i < MAX_SerialAxesNum; ++i)
				{
					int nVal = AxesGroupOfAxis[i];
					if (nVal > 0)
					{
						if ((nVal & (nVal - 1)) > 0)
						{
							return false;
						}
					}
				}
				return true;
			}
			#endregion "Internal Method"

			#region "Private Method"
			private static void RaiseLanguageChange()
			{
				if (DoLanguageChange != null)
					DoLanguageChange();
			}
			/// <summary>
			/// Bounds-checked view over an array: a read outside it returns default(T) (0 for int),
			/// and a write outside it is ignored. Callers rely on this; for example, index -1 from
			/// Axis.GetID reads 0, so the axis looks disabled.
			/// </summary>
			public class ArrayWrapper<T>
			{
				private T[] _arr;

				public ArrayWrapper(T[] arr) { _arr = arr; }

				public T this[int index]
				{
					get { return (index < 0 || index >= _arr.Length) ? default(T) : _arr[index]; }
					set { if (index >= 0 && index < _arr.Length) _arr[index] = value; }
				}

				/// <summary>
				/// Swaps in a new array while keeping the wrapper object, so readonly fields can
				/// still be refreshed.
				/// </summary>
				public void Reset(T[] new_arr) { _arr = new_arr; }
			} // End of class ArrayWrapper
			#endregion "Private Method"
		}
		#endregion "Class Param"

		#region "Class Axis"
		/// <summary>
		/// Per-axis queries over the Param arrays, using 0-based axis indices. The static counts
		/// and lists are computed when the class is first used, and Refresh recomputes only the two
		/// counts.
		/// </summary>
		public class Axis
		{
			#region "Public Method"
			/// <summary>
			/// 系統中是否有顯示Enable
			/// </summary>
			public static bool isEnable(int nAxisID)
			{
				// An axis is enabled when it has both a port and a name code. Through
				// ArrayWrapper, any out-of-range index, including -1, returns false.
				if (Param.AxisCorrespond[nAxisID] > 0 &&
					Param.AxisName[nAxisID] > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			/// <summary>
			/// Name codes of 10000 and above mark hidden axes, so a visible axis needs a code from
			/// 1 to 999.
			/// </summary>
			public static bool isVisible(int nAxisID)
			{
				if (Param.AxisName[nAxisID] > 0 &&
					Param.AxisName[nAxisID] < 1000)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			public static bool isEnable(string axisName)
			{
				int nAxisID = GetID(axisName);
				return isEnable(nAxisID);
			}
			public static bool isVisible(string axisName)
			{
				int nAxisID = GetID(axisName);
				return isVisible(nAxisID);
			}
			/// <summary>
			/// AxisType 0 means linear. isRotation treats any other value, including a negative
			/// one, as rotary.
			/// </summary>
			public static bool isLinear(int nAxisID)
			{
				if (Param.AxisType[nAxisID] == 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			public static bool isRotation(int nAxisID)
			{
				if (isLinear(nAxisID))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			/// <summary>
			/// An unknown name resolves to -1, whose type reads as 0, so this returns true for it.
			/// </summary>
			public static bool isLinear(string axisName)
			{
				int nAxisID = GetID(axisName);
				return isLinear(nAxisID);
			}
			/// <summary>
			/// Only AbsoluteType 3 counts as absolute; SupportAbsAxesID is built from this test.
			/// </summary>
			public static bool isAbsolute(int nAxisID)
			{
				if (Param.AbsoluteType[nAxisID] == 3)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			public static bool isDiameterType(int nAxisID)
			{
				if (Param.isDiameterType[nAxisID] == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			public static bool isDiameterType(string szAxisName)
			{
				int nAxisID = GetID(szAxisName);
				return isDiameterType(nAxisID);
			}
			/// <summary>
			/// Turns a name into a code, with letter X..W worth 100..900 plus the workpiece suffix,
			/// so "x2" becomes 102 and "Z" becomes 300. Returns the 0-based index of the first axis
			/// with that code. An empty name, a letter outside XYZABCUVW, or a suffix that isn't an
			/// unsigned number gives -1.
			/// </summary>
			public static int GetID(string AxisName)
			{
				if (AxisName.Length == 0)
				{
					return NOT_EXIST;
				}

				int nCode = NOT_EXIST;

				AxisName = AxisName.ToUpper();
				switch (AxisName.Substring(0, 1))
				{
					case "X":
						nCode = 100;
						break;
					case "Y":
						nCode = 200;
						break;
					case "Z":
						nCode = 300;
						break;
					case "A":
						nCode = 400;
						break;
					case "B":
						nCode = 500;
						break;
					case "C":
						nCode = 600;
						break;
					case "U":
						nCode = 700;
						break;
					case "V":
						nCode = 800;
						break;
					case "W":
						nCode = 900;
						break;
					default:
						return NOT_EXIST;
				}

				if (AxisName.Length > 1)
				{
					uint nWorkPiece = 0;
					try
					{
						nWorkPiece = Convert.ToUInt32(AxisName.Substring(1));
						nCode += (int)nWorkPiece;
					}
					catch
					{
						return NOT_EXIST;
					}
				}

				int axis_index;
				int nName;
				for (axis_index = 0; axis_index < MAX_SerialAxesNum; ++axis_index)
				{
					nName = Param.AxisName[axis_index];
					// Hidden axes (code + 10000) still match, so GetID finds them even though
					// isVisible rejects them.
					if (nName > 10000) nName -= 10000;
					if (nCode == nName)
					{
						return axis_index;
					}
				}

				return NOT_EXIST;
			}
			public static string GetName(int nAxisID)
			{
				return GetName(nAxisID, false);
			}
			/// <summary>
			/// Splits the name code into letter and workpiece. When the resource table has no
			/// entry, 302 becomes "Z2" and 300 becomes "Z". Hidden codes (10000 and above) give an
			/// empty string unless isGetHideAxisName strips the offset first, which turns 10302
			/// into "Z2".
			/// </summary>
			public static string GetName(int nAxisID, bool isGetHideAxisName)
			{
				string szAxisName = "";

				if (nAxisID < 0 || nAxisID >= MAX_SerialAxesNum)
				{
					return szAxisName;
				}

				int nParamValue = Param.AxisName[nAxisID];

				if (isGetHideAxisName && nParamValue > 10000) nParamValue -= 10000;

				if (nParamValue < 10000)
				{
					int nAxisCurName = nParamValue / DEF_WORKPIECE_NUM;
					// Resource text for MMI::Axis<n> takes precedence; the fixed letters are used
					// only when it is empty.
					szAxisName = ResMap.Lookup("MMI::Axis" + nAxisCurName.ToString());
					if (szAxisName.Length == 0)
					{
						switch (nAxisCurName)
						{
							case 1:
								{
									szAxisName = "X";
									break;
								}
							case 2:
								{
									szAxisName = "Y";
									break;
								}
							case 3:
								{
									szAxisName = "Z";
									break;
								}
							case 4:
								{
									szAxisName = "A";
									break;
								}
							case 5:
								{
									szAxisName = "B";
									break;
								}
							case 6:
								{
									szAxisName = "C";
									break;
								}
							case 7:
								{
									szAxisName = "U";
									break;
								}
							case 8:
								{
									szAxisName = "V";
									break;
								}
							case 9:
								{
									szAxisName = "W";
									break;
								}
							default:
								{
									break;
								}
						}
					}

					// The suffix is appended only to a non-empty name, so an unknown letter number
					// stays empty.
					if (szAxisName.Length != 0)
					{
						int G5X_ID = nParamValue % DEF_WORKPIECE_NUM;
						if (G5X_ID > 0)
						{
							szAxisName = szAxisName + G5X_ID.ToString();
						}
					}
				}

				return szAxisName;
			}

			/// <summary>
			/// Among enabled axes of the group, hidden ones included, an exact single-letter match
			/// wins at once. Otherwise the name with the smallest numeric suffix below 100 is
			/// returned, so X3 and X1 give X1. No match gives an empty string.
			/// </summary>
			public static string GetMinAxisName(string szAxis, int nAxisGroup)
			{
				List<string> AllAxisList = GetSupportAxesName(nAxisGroup, true);
				int nWorkPiece = DEF_WORKPIECE_NUM;
				string szRtnAxisName = "";
				int nVal;
				foreach (string szAxisName in AllAxisList)
				{
					if (szAxisName.StartsWith(szAxis))
					{
						if (szAxisName.Length == 1)
						{
							szRtnAxisName = szAxisName;
							break;
						}

						nVal = Utility.FastIntParse(szAxisName.Substring(1));
						if (nVal < nWorkPiece)
						{
							nWorkPiece = nVal;
							szRtnAxisName = szAxisName;
						}
					}
				}

				return szRtnAxisName;
			}

			/// <summary>
			/// Absolute value of the kernel's load figure, so its sign is dropped.
			/// </summary>
			public static int LoadingRate(int nAxisID)
			{
				return Math.Abs(Cnc.GetAxisLoad(nAxisID));
			}
			/// <summary>
			/// True when any of the six spindles with a motor type lists nAxisID in AxisSpindle.
			/// </summary>
			public static bool isSpindleAxis(int nAxisID)
			{
				for (int i = 0; i < 6; ++i)
				{
					int nSpindleAxisID = Param.AxisSpindle[i];
					if (nSpindleAxisID == nAxisID && Param.SpindleMotorType[i] != 0)
					{
						return true;
					}
				}
				return false;
			}
			public static int Resolution(int nAxisID)
			{
				return Param.SensorResolution[nAxisID];
			}
			public static int FeedbackMultiple(int nAxisID)
			{
				return Param.FeedbackMultiple[nAxisID];
			}
			/// <summary>
			/// Motor teeth divided by screw teeth; 20 motor and 40 screw teeth give 0.5. The
			/// division is in double, so zero screw teeth gives infinity or NaN rather than an
			/// exception.
			/// </summary>
			public static double TeethRatio(int nAxisID)
			{
				double denominator = ScrewTeeth(nAxisID);
				double numerator = MotorTeeth(nAxisID);
				return numerator / denominator;
			}
			public static double Pitch(int nAxisID)
			{
				return Param.ScrewPitch[nAxisID];
			}
			/// <summary>
			/// nAxisGroup is 1-based, so group 2 tests bit 1; a mask of 3 therefore belongs to both
			/// group 1 and group 2.
			/// </summary>
			public static bool isBelongToAxisGroup(int nAxisID, int nAxisGroup)
			{
				return (((Param.AxesGroupOfAxis[nAxisID] >> (nAxisGroup - 1)) & 0x01) > 0);
			}

			/// <summary>
			/// R21 equal to 0 means no group is singled out, so every group counts as active;
			/// otherwise only the group it names is active.
			/// </summary>
			public static bool isActiveAxisGroup(int nAxisGroup)
			{
				int nActiveAxGrp = Cnc.PLC.RRegister[21];
				if (nActiveAxGrp != 0 && nAxisGroup != nActiveAxGrp)
				{
					return false;
				}

				return true;
			}
			/// <summary>
			/// Recomputes only the counts; SupportAxesID, SupportAbsAxesID and SupportAxesName keep
			/// their startup values.
			/// </summary>
			public static void Refresh()
			{
				CountOfEnabled = GetCountOfEnabled();
				CountOfVisible = GetCountOfVisible();
			}
			/// <summary>
			/// The axis index 0..15 picks a PLC S bit through nSTATUS_Map, and homing counts as
			/// done only when that bit reads 0xFF.
			/// </summary>
			public static bool isHomeOK(int nAxisID)
			{
				if (Cnc.PLC.SBit[nSTATUS_Map[nAxisID]] == 0xFF)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			#endregion "Public Method"

			#region "Private Method"
			/// <summary>
			/// Counts axes that are enabled, visible and linear, so rotary axes are left out of
			/// this count but not of CountOfVisible.
			/// </summary>
			private static int GetCountOfEnabled()
			{
				int nSum = 0;
				int noffCnt = 0;

				for (nSum = 0; nSum < MAX_SerialAxesNum; nSum++)
				{
					if (isEnable(nSum) && isVisible(nSum) && isLinear(nSum))
					{
						noffCnt++;
					}
				}

				return noffCnt;
			}
			private static int GetCountOfVisible()
			{
				int nSum = 0;
				int noffCnt = 0;

				for (nSum = 0; nSum < MAX_SerialAxesNum; nSum++)
				{
					if (isEnable(nSum) && isVisible(nSum))
					{
						noffCnt++;
					}
				}

				return noffCnt;
			}
			/// <summary>
			/// Collects 1-based axis numbers (index + 1) of enabled, visible axes.
			/// </summary>
			private static List<int> GetSupportAxesID()
			{
				List<int> SupportAxesID = new List<int>();
				for (int i = 0; i < MAX_SerialAxesNum; i++)
				{
					if (isEnable(i) && isVisible(i))
					{
						SupportAxesID.Add(i + 1);
					}
				}
				return SupportAxesID;
			}
			private static List<int> GetAbsoluteAxesID()
			{
				List<int> SupportAbsAxesID = new List<int>();
				for (int i = 0; i < MAX_SerialAxesNum; i++)
				{
					if (isAbsolute(i))
					{
						SupportAbsAxesID.Add(i + 1);
					}
				}
				return SupportAbsAxesID;
			}
			/// <summary>
			/// Builds names from the fixed letters, without a resource lookup. Code / 100 picks the
			/// letter (1 = X up to 9 = W), and a non-zero code % 100 is appended, so 502 gives B2.
			/// Codes whose letter number is 0 or above 9 are skipped.
			/// </summary>
			private static List<string> GetSupportAxesName()
			{
				List<string> SupportAxesName = new List<string>();
				string AxesList = "XYZABCUVW";
				for (int i = 0; i < MAX_SerialAxesNum; i++)
				{
					if (isEnable(i) && isVisible(i))
					{
						int nAxisCurName = 0;
						int nG5X_ID = 0;
						string szAxesName = "";

						nAxisCurName = Param.AxisName[i] / DEF_WORKPIECE_NUM;
						if (nAxisCurName > 0 && nAxisCurName <= AxesList.Length)
						{
							szAxesName = AxesList.Substring(nAxisCurName - 1, 1);
							nG5X_ID = Param.AxisName[i] % DEF_WORKPIECE_NUM;
							if (nG5X_ID > 0)
							{
								szAxesName = szAxesName + nG5X_ID;
							}
							SupportAxesName.Add(szAxesName);
						}
					}
				}
				return SupportAxesName;
			}
			/// <summary>
			/// Unlike the overload above, this filters by axes group, ignores visibility, can
			/// include hidden axes, and uses GetName, so resource names apply.
			/// </summary>
			private static List<string> GetSupportAxesName(int nAxisGroup, bool isGetHideAxis)
			{
				List<string> SupportAxesName = new List<string>();
				for (int i = 0; i < MAX_SerialAxesNum; i++)
				{
					if (isEnable(i) && isBelongToAxisGroup(i, nAxisGroup))
					{
						string name = GetName(i, isGetHideAxis);
						if (name.Length > 0)
						{
							SupportAxesName.Add(name);
						}
					}
				}
				return SupportAxesName;
			}
			/// <summary>
			/// Teeth parameters come in pairs per axis: index 2n is the screw and 2n+1 the motor.
			/// </summary>
			private static int ScrewTeeth(int nAxisID)
			{
				return Param.ScrewTeeth[nAxisID * 2];
			}
			private static int MotorTeeth(int nAxisID)
			{
				return Param.ScrewTeeth[nAxisID * 2 + 1];
			}
			#endregion "Private Method"

			#region "Member"
			public static int CountOfEnabled = GetCountOfEnabled();
			public static int CountOfVisible = GetCountOfVisible();
			public static readonly List<int> SupportAxesID = GetSupportAxesID();
			public static readonly List<int> SupportAbsAxesID = GetAbsoluteAxesID();
			public static readonly List<string> SupportAxesName = GetSupportAxesName();
			/// <summary>
			/// Maps each axis index to the PLC S bit read by isHomeOK; only indices 0..15 exist.
			/// </summary>
			private static readonly int[] nSTATUS_Map = new int[] { 16, 17, 18, 140, 141, 19, 142, 143, 144, 145, 146, 147, 148, 149, 150, 151 };
			public const int Num = 16;

			#endregion "Member"
		}
		#endregion "Class Axis"

		#region "Class AxesGroup"
		public class AxesGroup
		{
			/// <summary>
			/// Axes group numbers (1-based, as Feedrate and the kernel take them).
			/// </summary>
			public enum No
			{
				Group1 = 1,
				Group2 = 2,
			}

			#region "Property"
			/// <summary>
			/// Reads R5901..R5904 for groups 1..4; any other ID falls back to group 1. The value is
			/// scaled by the linear decimal places and shown with one decimal in SI units, two
			/// otherwise. For example, R5901 = 12345 with 3 decimal places is 12.345, shown as
			/// "12.3" in SI.
			/// </summary>
			public static string Feedrate(int GroupID)
			{
				double feedrate;
				switch (GroupID)
				{
					case 1:
						feedrate = Cnc.PLC.RRegister[5901];
						break;
					case 2:
						feedrate = Cnc.PLC.RRegister[5902];
						break;
					case 3:
						feedrate = Cnc.PLC.RRegister[5903];
						break;
					case 4:
						feedrate = Cnc.PLC.RRegister[5904];
						break;
					default:
						feedrate = Cnc.PLC.RRegister[5901];
						break;
				}
				feedrate /= (double)Math.Pow(10, State.DecPtForLinearAxis);
				if (State.isSI_Unit == true)
					return feedrate.ToString("0.0");
				else
					return feedrate.ToString("0.00");
			}

			/// <summary>
			/// R(791 + group) holds a 1-based spindle number, so it must be 1..6; any other value
			/// makes GetSpindle throw.
			/// </summary>
			public static Spindle ActiveSpindle(int GroupID)
			{
				int nSpdMotorID = Cnc.PLC.RRegister[791 + GroupID] - 1;
				return GetSpindle(nSpdMotorID);
			}

			/// <summary>
			/// Two-step lookup: R(790 + group) gives the spindle ID, and R(770 + ID) holds its
			/// speed. For example, group 1 with R791 = 2 reads R772.
			/// </summary>
			public static string SpindleSpeed(int GroupID)
			{
				return Cnc.PLC.RRegister[770 + SpindleID(GroupID)].ToString();
			}
			#endregion "Property"

			public const int MAX_GROUPNUMBER = 4;

			#region "Live In Simple"

			/// <summary>
			/// Plain static storage set and read by callers, with no kernel access.
			/// </summary>
			public static int AutoProg2StartLineNo
			{
				get { return m_nAutoAxesGroupStartLineNo; }
				set { m_nAutoAxesGroupStartLineNo = value; }
			}
			public static int MDIProg2StartLineNo
			{
				get { return m_nMDIAxesGroupStartLineNo; }
				set { m_nMDIAxesGroupStartLineNo = value; }
			}

			#endregion "Live In Simple"

			private static int m_nAutoAxesGroupStartLineNo = 0;
			private static int m_nMDIAxesGroupStartLineNo = 0;

			private static int SpindleID(int GroupID)
			{
				return Cnc.PLC.RRegister[790 + GroupID];
			}
		}
		#endregion "Class AxesGroup"

		#region "Serial Servo"
		/// <summary>
		/// Vendor detection, parameter I/O, caches and CNC sync for serial servo drives on ports
		/// 1..16, as mapped by Param.AxisCorrespond. Vendor-by-port tables drive the SoftMotion
		/// (M2) path, and vendor-by-axis tables drive the CiA402 (M3) path.
		/// </summary>
		public class SerialServo
		{
			#region"Struct"

			public struct AxisInfo
			{
				public ServoVendorID VendorID;
				public int nAxisID;
				public int nPortID;
				public String szName;
				public int nAxisType;   //主軸：1 普通軸：0
			}

			public struct VendorInfo
			{
				public EVendorID VendorID;
				public int nAxisID;
				public int nParamCapacity; // 0:歷史; 1:成功; 2:滿; 255:馬達帳碼尚未下載;
			}

			#endregion

			#region "Property"

			public const int NumOfDevInfo = 8;

			/// <summary>
			/// Set once the cache thread has built all caches; isServoDataReady and isAbsUsage
			/// depend on it.
			/// </summary>
			private static bool m_bServoDataReady = false;
			/// <summary>
			/// Latches true after a successful vendor query; while it is false, isConnect queries
			/// again.
			/// </summary>
			private static bool m_bConnect = false;
			private static int m_nNumOfConnectServo = 0;
			/// <summary>
			/// Counted by UpdateAllAxesList for ports whose vendor supports auto-tuning.
			/// </summary>
			private static int m_nTunableAxis = 0;
			/// <summary>
			/// Set by the startup threads from the absolute-usage checks; it gates
			/// EnableAbsHomeSet.
			/// </summary>
			private static bool m_bAbsUsage = false;

			#endregion "Property"

			#region "Constructor"

			/// <summary>
			/// Machine's m_SerialServo field runs this at startup. Vendor IDs come first because
			/// each list filters ports with isReady. The spindle lists come before the axis lists
			/// because the axis lists leave out spindle axes found through SpindleIdList. The first
			/// query's result is not stored in m_bConnect, so UpdateAllAxesList's isConnect check
			/// queries once more.
			/// </summary>
			public SerialServo()
			{
				CombineVendorIdAndPort();
				SpindlePortNoList = GetSpindlePortNoList();
				SpindleIdList = GetSpindleIdList();
				AxesPortNoList = GetAxesPortNoList();
				AxesIdList = GetAxesIdList();
				AxisSpindleArray = GetAxisSpindleArray();
				UpdateAllAxesList();
			}

			#endregion "Constructor"

			#region "Public Method"

			/// <summary>
			/// A port is usable when it is 1..16 and its stored vendor is not WrongPort, NYQ or
			/// syx1300. Ports never queried keep the array's default value.
			/// </summary>
			public static bool isReady(int nPortID)
			{
				if (nPortID <= 0 || nPortID >= 17)
				{
					return false;
				}

				if (m_VendorIdByPort[nPortID] == ServoVendorID.WrongPort)
				{
					return false;
				}

				if (m_VendorIdByPort[nPortID] == ServoVendorID.NYQ || m_VendorIdByPort[nPortID] == ServoVendorID.syx1300)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Lists the EVendorID values supported here; all others return false.
			/// </summary>
			public static bool isVendorSupport(EVendorID VendorID)
			{
				switch (VendorID)
				{
					case EVendorID.YEA10:
					case EVendorID.YEA11:
					case EVendorID.YEA12:
					case EVendorID.yea:
					case EVendorID.hgr:
					case EVendorID.era:
					case EVendorID.hdr:
					case EVendorID.slm:
						return true;
					default:
						return false;
				}
			}

			/// <summary>
			/// Call this once, because every call attaches another Tick handler. Parameter 9 equal
			/// to 103, which Protocol maps to CiA402, selects the M3 handler; any other value
			/// selects the cache-thread handler.
			/// </summary>
			public static void Initialize()
			{
				if (Cnc.Param[9] == 103)
				{
					m_BackgndTmr.Tick += new EventHandler(m_BackgndTmr_TickM3);
				}
				else
				{
					m_BackgndTmr.Tick += new EventHandler(m_BackgndTmr_Tick);
				}

				m_BackgndTmr.Enabled = true;
			}
			/// <summary>
			/// Read Data From SerialServo/Cache
			/// </summary>
			/// <param name="nPortNo">1~20</param>
			/// <param name="index">[0~65535]</param>
			/// <param name="subindex">[0~255]</param>
			/// <param name="nRetValue">[Ref]</param>
			/// <returns>True if Success</returns>
			public static bool ReadData(int nPortNo, int nIndex, int nSubIndex, ref int nRetValue)
			{
				// Reads from the drive and, on success, copies the value into the port's cache
				// when one exists. Before the cache thread has run, no cache exists and the value
				// is only returned.
				bool isRetOK = ReadRawData(nPortNo, nIndex, nSubIndex, ref nRetValue);

				if (isRetOK && m_CacheData[nPortNo] != null)
				{
					m_CacheData[nPortNo].UpdateCache(nIndex, nSubIndex, nRetValue);
				}

				return isRetOK;
			}
			/// <summary>
			/// Read Data From Cache
			/// </summary>
			/// <param name="nPortNo">1~20</param>
			/// <param name="nCacheIndx">[0~65535]</param>
			/// <param name="nRetValue">[Ref]</param>
			/// <returns>True if Success</returns>
			public static bool ReadData(int nPortNo, int nCacheIndx, ref int nRetValue)
			{
				// Cache-only read by cache index; returns false when the port has no cache yet.
				if (m_CacheData[nPortNo] == null)
				{
					return false;
				}

				return m_CacheData[nPortNo].Read(nCacheIndx, ref nRetValue);
			}

			/// <summary>
			/// Write Data to SerialServo/Cache
			/// </summary>
			/// <param name="nPortNo">1~20</param>
			/// <param name="index">[0~65535]</param>
			/// <param name="subindex">[0~255]</param>
			/// <param name="nValue"></param>
			/// <returns>True if Success</returns>
			public static bool WriteData(int nPortNo, int nIndex, int nSubIndex, int nValue)
			{
				// WriteRawData rounds Kp values down to a multiple of 10 before they reach the
				// drive. For syx2000 save, authority and reset writes, success also requires the
				// drive to report a finished state. That polling overwrites nValue with the
				// read-back value, which the cache then stores; otherwise the cache gets the value
				// as passed in.
				bool isWriteOK = WriteRawData(nPortNo, nIndex, nSubIndex, nValue);
				if (isWriteOK && isStateParameter(nPortNo, nIndex, nSubIndex))
				{
					isWriteOK = ProcessStateParameter(nPortNo, nIndex, nSubIndex, ref nValue);
				}

				if (isWriteOK && m_CacheData[nPortNo] != null)
				{
					m_CacheData[nPortNo].UpdateCache(nIndex, nSubIndex, nValue);
				}

				return isWriteOK;
			}
			/// <summary>
			/// Write Data to Cache
			/// </summary>
			/// <param name="nPortNo">1~20</param>
			/// <param name="nCacheIndx">[0~65535]</param>
			/// <param name="nValue"></param>
			/// <returns>True if Success</returns>
			public static bool WriteData(int nPortNo, int nCacheIndx, int nValue)
			{

				if (m_CacheData[nPortNo] == null)
				{
					return false;
				}

				// Changes only the cache; nothing is sent to the drive.
				return m_CacheData[nPortNo].Write(nCacheIndx, nValue);
			}
			/// <summary>
			/// FunctionCode=7 ; Get SerialNumber
			/// FunctionCode=8 ; Get PartNumber
			/// FunctionCode=23; Get MfgData
			/// FunctionCode=24; Get SwCfgInfo in Hex
			/// FunctionCode=25; Get HwContentInfo in Hex
			/// </summary>
			/// <param name="nAxisID">1~8</param>
			/// <param name="FunctionCode">[23 ~ 37]</param>
			/// <returns></returns>
			public static string GetDeviceInfo(int nAxisID, int nFunctionCode)
			{
				// The ServoNet call takes an axis number one higher than the index passed here.
				nAxisID++;
				return Cnc.ServoNet.GetDeviceInfo(nAxisID, nFunctionCode);
			}
			public static bool AxisTuningSetWatchMode(int nAxisID, int isWatchMode)
			{
				nAxisID++;
				return Cnc.ServoNet.AxisTuningSetWatchMode(nAxisID, isWatchMode);
			}

			/// <summary>
			/// Maps an object index and subindex to a position in the port's cache, or -1 when the
			/// port has no cache.
			/// </summary>
			public static int GetCacheListIndex(int nPortNo, int nIndex, int nSubIndex)
			{
				if (m_CacheData[nPortNo] == null)
				{
					return NOT_EXIST;
				}

				return m_CacheData[nPortNo].GetIndex(nIndex, nSubIndex);
			}

			#endregion "Public Method"

			#region "Property & Internal"

			public static ServoVendorID[] VendorIdByPortList
			{
				get
				{
					return m_VendorIdByPort;
				}
			}
			/// <summary>
			/// Servo type 102 maps to SoftMotion and 103 to CiA402; every other value, including
			/// the other serial types, maps to Disable.
			/// </summary>
			public static EProtocol Protocol
			{
				get
				{
					switch (Machine.Param.ServoType)
					{
						case 102:
							return EProtocol.SoftMotion;
						case 103:
							return EProtocol.CiA402;
						default:
							return EProtocol.Disable;
					}
				}
			}
			/// <summary>
			/// Until the query reports a connection, each call queries every mapped port again,
			/// including QueryVendorID's retries; once true, the result is kept.
			/// </summary>
			public static bool isConnect
			{
				get
				{
					if (!Machine.Param.isSerialServo())
					{
						return false;
					}

					if (!m_bConnect)
					{
						m_bConnect = CombineVendorIdAndPort();
					}

					return m_bConnect;
				}
			}
			/// <summary>
			/// CiA402 readiness comes from DriverInfoM3; the other protocols wait for the cache
			/// thread to finish.
			/// </summary>
			public static bool isServoDataReady
			{
				get
				{
					if (Protocol == EProtocol.CiA402)
					{
						return isSchemaReady;
					}
					else
					{
						return m_bServoDataReady;
					}
				}
			}
			/// <summary>
			/// True only for the position-loop-gain object of the port's vendor: index 0x2102
			/// subindex 2 for the YEA types, and 0x20C9 subindex 4 for syx2000.
			/// </summary>
			public static bool isKpChange(int nPortID, int nIndex, int nSubIndex)
			{
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				switch (VendorID)
				{
					case ServoVendorID.YEA10:
					case ServoVendorID.YEA11:
					case ServoVendorID.YEA12:
						{
							return isM2YaskawaKpParam(nIndex, nSubIndex);
						}
					case ServoVendorID.syx2000:
						{
							return isM2CallenoKpParam(nIndex, nSubIndex);
						}
					default:
						{
							return false;
						}
				}
			}
			public static bool isCallenoSpdHomeOffsetChange(int nPortID, int nIndex, int nSubIndex)
			{
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				switch (VendorID)
				{
					case ServoVendorID.syx2000:
						{
							return isM2CallenoSpdHomeOffsetParam(nIndex, nSubIndex);
						}
					default:
						{
							return false;
						}
				}
			}
			/// <summary>
			/// True once UpdateAllAxesList has counted at least one port whose vendor supports
			/// auto-tuning.
			/// </summary>
			public static bool isEnableAutoTuning
			{
				get
				{
					if (m_nTunableAxis == 0)
					{
						return false;
					}
					return true;
				}
			}
			public static bool isSupportAutoTuning(ServoVendorID VendrID)
			{
				switch (VendrID)
				{
					case ServoVendorID.YEA10:
					case ServoVendorID.YEA11:
					case ServoVendorID.YEA12:
					case ServoVendorID.syx2000:
						return true;
					default:
						return false;
				}
			}
			public static bool isAxesParamReady
			{
				get
				{
					return Calleno.OpenCNC.SerialServo.isAxesParamReady;
				}
			}
			public static bool isSchemaReady
			{
				get
				{
					return DriverInfoM3.isReady;
				}
			}
			public static EVendorID[] VendorIDByAxisArray
			{
				get
				{
					return m_VendorIDByAxis;
				}
			}
			public static List<VendorInfo> AxisVendorList
			{
				get
				{
					return m_AxisVendorList;
				}
			}
			#endregion

			#region "Standardization - Kp & Home Offset & AbsMode(Spindle)"
			/// <summary>
			/// 自動調諧界面Table顯示(Table數據)標準化
			/// </summary>
			/// <param name="readorwritedata">標準化類型</param>
			/// <param name="nPortID">埠號</param>
			/// <param name="nIndex">參數號</param>
			/// <param name="nSubIndex">參數號子索引</param>
			/// <param name="nRetValue">參數值</param>
			/// <returns></returns>
			public static void StanderlizeSerialParamValue(StandlizeType readorwritedata, int nPortID, int nIndex, int nSubIndex, ref int nRetValue)
			{
				// For a Kp object with StandlizeType.Get, the value is truncated toward zero to a
				// multiple of 10, so 437 becomes 430 and -437 becomes -430. Other objects, types
				// and vendors pass through unchanged.
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				switch (VendorID)
				{
					case ServoVendorID.YEA10:
					case ServoVendorID.YEA11:
					case ServoVendorID.YEA12:
						if (isM2YaskawaKpParam(nIndex, nSubIndex) && readorwritedata == StandlizeType.Get)
						{
							nRetValue = nRetValue / 10;
							nRetValue = nRetValue * 10;
						}
						break;
					case ServoVendorID.syx2000:
						if (isM2CallenoKpParam(nIndex, nSubIndex) && readorwritedata == StandlizeType.Get)
						{
							nRetValue = nRetValue / 10;
							nRetValue = nRetValue * 10;
						}
						break;
					default:
						break;
				}
			}
			/// <summary>
			/// 標準化伺服Kp Value & CNC Kp Value
			/// </summary>
			/// <param name="readorwritedata">標準化類型</param>
			/// <param name="nAxisID">軸號 1~8</param>
			/// <param name="nRetValue"></param>
			/// <returns>
			/// Get : 伺服Kp的標準化數值(Get)
			/// CNCGet : CNCKp的標準化數值(Get)
			/// Set : 伺服Kp的標準化數值(Set)
			/// </returns>
			public static int StanderlizeKpParamValue(StandlizeType readorwritedata, int nAxisID, int nParamValue)
			{
				// nAxisID is 1-based. For the four Kp vendors, CNCGet multiplies by 10 (CNC 45
				// becomes servo 450), and Set divides by 10 with truncation (servo 437 becomes CNC
				// 43). Any other type or vendor returns the fixed value 10, not the input.
				int nPortID = Machine.Param.AxisCorrespond[nAxisID - 1];
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				int retValue = 10;
				switch (VendorID)
				{
					case ServoVendorID.YEA10:
					case ServoVendorID.YEA11:
					case ServoVendorID.YEA12:
					case ServoVendorID.syx2000:
						{
							if (readorwritedata == StandlizeType.CNCGet)
							{
								retValue = nParamValue * 10;
							}
							else if (readorwritedata == StandlizeType.Set)
							{
								retValue = nParamValue / 10;
							}
						}
						break;
					default:
						break;
				}
				return retValue;
			}
			#endregion

			#region "Tool Function"

			/// <summary>
			/// Returns the 1-based number of the first axis mapped to the port, or -1.
			/// </summary>
			public static int GetAxisIdByPort(int nPortNum)
			{
				int nAxisID = NOT_EXIST;
				for (int axis_index = 0; axis_index < MAX_SerialAxesNum; ++axis_index)
				{
					if (Param.AxisCorrespond[axis_index] == nPortNum)
					{
						nAxisID = axis_index + 1;
						break;
					}
				}
				return nAxisID;
			}

			/// <summary>
			/// SpindlePortNoList and SpindleIdList are built with the same filter, so equal
			/// positions describe the same spindle.
			/// </summary>
			public static int GetSpindleIdByPort(int nPortNo)
			{
				for (int i = 0; i < SpindlePortNoList.Count; ++i)
				{
					if (SpindlePortNoList[i] == nPortNo)
					{
						return SpindleIdList[i];
					}
				}
				return NOT_EXIST;
			}

			/// <summary>
			/// nAxisID is 0-based. SoftMotion looks up the vendor of the axis's port, while CiA402
			/// reads the axis vendor stored at nAxisID + 1. An empty string means no usable vendor
			/// or protocol.
			/// </summary>
			public static string GetVendorIdClassName(int nAxisID)
			{
				if (Protocol == EProtocol.SoftMotion)
				{
					int PortID = Machine.Param.AxisCorrespond[nAxisID];
					if (isReady(PortID))
					{
						ServoVendorID VendorID = VendorIdByPortList[PortID];
						return VendorID.ToString();
					}
				}
				else if (Protocol == EProtocol.CiA402)
				{
					EVendorID VendorID = VendorIDByAxisArray[nAxisID + 1];
					if (VendorID != EVendorID.Unavailable && VendorID != EVendorID.Unknown)
					{
						return VendorID.ToString();
					}
				}
				return "";
			}
			#endregion

			#region "Update AxesInfo & Get Ablsolute_abxId_List"

			/// <summary>
			/// All three must hold: the CNC is ready, the mode is MachineAdjust, and at startup at
			/// least one axis was found using absolute position.
			/// </summary>
			public static bool EnableAbsHomeSet()
			{
				if (Machine.Status.isReady && Cnc.State.CncMode == ECncMode.MachineAdjust
					&& m_bAbsUsage)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Rebuilds, in axis order, the list of axes whose port is ready. GetAxisInfo indexes
			/// this list by position, which equals the axis index only while every earlier axis is
			/// also ready.
			/// </summary>
			public static void UpdateAllAxesList()
			{
				if (!isConnect)
				{
					return;
				}

				m_AllAxesInfo.Clear();
				for (int i = 0; i < MAX_SerialAxesNum; i++)
				{
					int PortNum = Machine.Param.AxisCorrespond[i];
					if (isReady(PortNum))
					{
						SetAxisInfo(i, PortNum, VendorIdByPortList[PortNum]);
						if (isSupportAutoTuning(VendorIdByPortList[PortNum]))
						{
							m_nTunableAxis++;
						}
					}
				}
				m_nNumOfConnectServo = m_AllAxesInfo.Count;
			}

			/// <summary>
			/// Returns 16 names, one per axis slot, empty for disabled axes. An axis driving a
			/// spindle that has a motor type is named S plus the 1-based spindle number;
			/// AxisSpindle[0] = 4 names axis index 3 "S1". Other axes get GetName, with hidden
			/// names included.
			/// </summary>
			public static List<string> GetAllAxesName()
			{
				List<string> AxisNameList = new List<string>();
				for (int i = 0; i < MAX_SerialAxesNum; i++)
				{
					string szName = "";
					if (Machine.Axis.isEnable(i))
					{
						bool isSpindle = false;
						for (int j = 0; j < 6; j++)
						{
							if (Machine.Param.SpindleMotorType[j] > 0 &&
								Machine.Param.AxisSpindle[j] > 0 &&
								i == Machine.Param.AxisSpindle[j] - 1)
							{
								szName = string.Format("S{0}", j + 1);
								isSpindle = true;
								break;
							}
						}
						if (!isSpindle)
						{
							szName = Machine.Axis.GetName(i, true);
						}
					}
					AxisNameList.Add(szName);
				}
				return AxisNameList;
			}

			public static AxisInfo GetAxisInfo(int nAxisID)
			{
				return m_AllAxesInfo[nAxisID];
			}

			public static int NumOfConnectServo
			{
				get
				{
					return m_nNumOfConnectServo;
				}
			}
			/// <summary>
			/// Counts axis slots 1..16 whose CiA402 vendor is hgr, era, hdr, syx or slm.
			/// </summary>
			public static int NumOfM3ConnectServo
			{
				get
				{
					int nCnt = 0;
					for (int i = 0; i < MAX_SerialAxesNum; i++)
					{
						EVendorID VendorID = VendorIDByAxisArray[i + 1];
						switch (VendorID)
						{
							case EVendorID.hgr:
							case EVendorID.era:
							case EVendorID.hdr:
							case EVendorID.syx:
							case EVendorID.slm:
								nCnt++;
								break;
							default:
								break;
						}
					}
					return nCnt;
				}
			}

			/// <summary>
			/// A name starting with S marks the axis as a spindle (type 1). The full name list is
			/// rebuilt on each call.
			/// </summary>
			private static void SetAxisInfo(int nAxisID, int nPortID, ServoVendorID VendorID)
			{
				List<string> AxisNameList = GetAllAxesName();
				bool isSpindle = false;
				if (AxisNameList[nAxisID].StartsWith("S"))
				{
					isSpindle = true;
				}

				AxisInfo Info = new AxisInfo();
				Info.nAxisID = nAxisID;
				Info.nPortID = nPortID;
				Info.VendorID = VendorID;
				Info.szName = AxisNameList[nAxisID];
				Info.nAxisType = isSpindle ? 1 : 0;
				m_AllAxesInfo.Add(Info);
			}

			#endregion

			#region "Internal Function"

			/// <summary>
			/// Read Data from Cache
			/// </summary>
			/// <param name="node_id">1~20</param>
			/// <param name="index">[0 ~ 65535]</param>
			/// <param name="sub_index">[0 ~ 255]</param>
			/// <param name="RetValue">[Ref]</param>
			/// <returns>True if Success</returns>
			public static bool ReadRawData(int node_id, int index, int sub_index, ref int RetValue)
			{
				// Any kernel result below 1 counts as a failure.
				if (Cnc.ServoNet.ReadData(node_id, index, sub_index, ref RetValue) < 1)
				{
					return false;
				}
				return true;
			}
			/// <summary>
			/// Standardizes a Kp value and writes it. Only on success does it raise
			/// SerialParamChange, passing the value actually sent. The handler is copied to a local
			/// first, so an unsubscribe between the check and the call cannot leave it null.
			/// </summary>
			private static bool WriteRawData(int node_id, int index, int sub_index, int Value)
			{
				StanderlizeSerialParamValue(StandlizeType.Get, node_id, index, sub_index, ref Value);
				if (Cnc.ServoNet.WriteData(node_id, index, sub_index, Value) < 1)
				{
					return false;
				}
				SerialServoEventHandler handler = SerialParamChange;
				if (handler != null)
					handler(node_id, index, sub_index, Value);
				return true;
			}
			/// <summary>
			/// Polls the read-back up to ten more times, 300 ms apart, so a state write can block
			/// the caller for about three seconds.
			/// </summary>
			private static bool ProcessStateParameter(int nPortNo, int nIndex, int nSubIndex, ref int nValue)
			{
				int nRetryCount = 0;
				bool isSuccess = true;
				bool isReadBack = isReadBackSuccess(nPortNo, nIndex, nSubIndex, ref nValue);
				while (!isReadBack && nRetryCount < 10)
				{
					Thread.Sleep(300);
					nRetryCount++;
					isReadBack = isReadBackSuccess(nPortNo, nIndex, nSubIndex, ref nValue);
				}

				if (nRetryCount >= 10)
				{
					isSuccess = false;
				}
				return isSuccess;
			}
			/// <summary>
			/// Only syx2000 drives have these state objects: subindex 4 of the save, authority or
			/// reset index.
			/// </summary>
			private static bool isStateParameter(int nPortNo, int nIndex, int nSubIndex)
			{
				bool isState = false;
				if (m_VendorIdByPort[nPortNo] != ServoVendorID.syx2000)
				{
					return isState;
				}

				bool isSave = (nIndex == M2PARAM_SYN_SAVE && nSubIndex == 4);
				bool isAuthority = (nIndex == M2PARAM_SYN_AUTHORITY && nSubIndex == 4);
				bool isReset = (nIndex == M2PARAM_SYN_RESET && nSubIndex == 4);
				isState = isSave || isAuthority || isReset;
				return isState;
			}
			/// <summary>
			/// Authority is accepted at 0, 1, 2 or 7, and save or reset at 0; nValue receives what
			/// was read.
			/// </summary>
			private static bool isReadBackSuccess(int nPortNo, int nIndex, int nSubIndex, ref int nValue)
			{
				bool isSuccess = false;
				ReadRawData(nPortNo, nIndex, nSubIndex, ref nValue);
				switch (nIndex)
				{
					case M2PARAM_SYN_AUTHORITY:
						if (nValue == 0 || nValue == 1 || nValue == 2 || nValue == 7)
						{
							isSuccess = true;
						}
						break;
					case M2PARAM_SYN_SAVE:
					case M2PARAM_SYN_RESET:
						if (nValue == 0)
						{
							isSuccess = true;
						}
						break;
					default:
						break;
				}
				return isSuccess;
			}
			/// <summary>
			/// True only when the kernel reports the value as retrieved.
			/// </summary>
			public static bool ParamGetValue(int nAxisID, int nParamNo, ref int nValue)
			{
				EParamStatus nRetVal = (EParamStatus)Calleno.OpenCNC.SerialServo.AxisParamGetValue(nAxisID, nParamNo, ref nValue);
				if (nRetVal == EParamStatus.Retrived)
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// Parameter 3904 is reloaded after the put, following the 400 ms pause inside
			/// isNeedReload.
			/// </summary>
			public static void ParamPutValue(int nAxisID, int nParamNo, int nValue)
			{
				Calleno.OpenCNC.SerialServo.AxisParamPutValue(nAxisID, nParamNo, nValue);
				if (isNeedReload(nParamNo))
				{
					ParamReloadValue(nAxisID, nParamNo);
				}
			}
			public static int ParamGetStatus(int nAxisID, int nParamNo)
			{
				return Calleno.OpenCNC.SerialServo.AxisParamGetStatus(nAxisID, nParamNo);
			}
			public static void ParamReloadValue(int nAxisID, int nParamNo)
			{
				Calleno.OpenCNC.SerialServo.AxisParamReloadValue(nAxisID, nParamNo);
			}

			/// <summary>
			/// Blocks the calling thread behind a progress box until the protocol's data is ready.
			/// It checks every 1.5 s and moves the bar from 10 up to 99, then shows 100. There is
			/// no time limit; Disable returns at once.
			/// </summary>
			public static void LoadSerialParam()
			{
				Frm_ProgressBox frm = new Frm_ProgressBox();
				int percentage = 10;
				switch (Protocol)
				{
					case EProtocol.SoftMotion:
						while (!isServoDataReady)
						{
							frm.ControlBox = false;
							frm.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), percentage);
							Thread.Sleep(1500);
							if (percentage < 99) percentage++;
						}
						break;
					case EProtocol.CiA402:
						while (!isSchemaReady)
						{
							frm.ControlBox = false;
							frm.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), percentage);
							Thread.Sleep(1500);
							if (percentage < 99) percentage++;
						}
						break;
					default:
						frm = null;
						return;
				}
				frm.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), 100);
				frm = null;
			}
			#endregion "Internal Function"

			#region "Private Method"

			/// <summary>
			/// 讀寫伺服參數型態
			/// </summary>
			/// <param name="nAxisNum"></param>
			/// <returns></returns>
			private static ServoVendorID QueryVendorID(int nAxisNum)
			{
				// Reads object 4120 subindex 1 for the vendor code, with six tries in all. A
				// result of -1 returns WrongPort at once, a positive result is the vendor, and
				// anything else retries. If the last try returned -2, the result is
				// VenderFwOutOfRange; otherwise it is Unavailable.
				if (nAxisNum <= 0)
					return ServoVendorID.WrongPort;

				ServoVendorID retVendorID = ServoVendorID.Unavailable;
				int retryQueryVendorID = 0;
				int retVal = 0;
				do
				{
					int vendorId = 0;
					retVal = Cnc.ServoNet.ReadData(nAxisNum, 4120, 1, ref vendorId);
					if (retVal == -1)
						return ServoVendorID.WrongPort;
					if (retVal > 0)
					{
						retVendorID = (ServoVendorID)vendorId;
						break;
					}
					retryQueryVendorID++;
				} while (retryQueryVendorID <= 5);
				if (retVal == -2)
					return ServoVendorID.VenderFwOutOfRange;
				return retVendorID;
			}
			/// <summary>
			/// 讀寫伺服參數型態
			/// </summary>
			/// <returns></returns>
			private static bool CombineVendorIdAndPort()
			{
				// Queries each mapped port 1..16 and stores its vendor. A firmware-out-of-range
				// answer stops the loop and returns false, leaving later ports unqueried. Any
				// other result except WrongPort, including Unavailable, counts as connected.
				bool isConnect = false;
				for (int i = 0; i < MAX_SerialAxesNum; ++i)
				{
					int nPortID = Machine.Param.AxisCorrespond[i];
					if (nPortID > 0 && nPortID < 17)
					{
						ServoVendorID result = QueryVendorID(nPortID);
						m_VendorIdByPort[nPortID] = result;

						if (result == ServoVendorID.VenderFwOutOfRange)
						{
							return false;
						}

						if (result != ServoVendorID.WrongPort)
						{
							isConnect = true;
						}
					}
				}
				return isConnect;
			}
			/// <summary>
			/// While not connected, the timer stays on and this retries on the next tick. Once
			/// connected, it starts the cache thread once, at normal priority when the platform
			/// supports IO scan and highest otherwise, and then turns the timer off.
			/// </summary>
			private static void m_BackgndTmr_Tick(object sender, EventArgs e)
			{
				if (!isConnect)
				{
					return;
				}

				if (m_InitCacheSystemThread == null)
				{
					m_InitCacheSystemThread = new Thread(InitialParamCacheSystem);
					if (Platform.isSupportIOScan)
					{
						m_InitCacheSystemThread.Priority = ThreadPriority.Normal;
					}
					else
					{
						m_InitCacheSystemThread.Priority = ThreadPriority.Highest;
					}
					m_InitCacheSystemThread.Start();
				}

				m_BackgndTmr.Enabled = false;
			}

			/// <summary>
			/// Waits, tick by tick, until the kernel has the axis parameters. It then stops the
			/// timer before doing the work, so the work runs once. It fills the vendor tables,
			/// hands the vendor list to DriverInfoM3, and records whether any absolute axis uses
			/// absolute position.
			/// </summary>
			private static void m_BackgndTmr_TickM3(object sender, EventArgs e)
			{
				if (!isAxesParamReady)
				{
					return;
				}

				m_BackgndTmr.Enabled = false;
				QueryAxesVenderID();
				DriverInfoM3.InfoList = m_AxisVendorList;
				DriverInfoM3.SerialParamDump();
				m_bAbsUsage = GetM3AbsUsageAxesID().Count > 0;
			}

			/// <summary>
			/// Thread to Read Param To Cache and Process KpValue en, and Spd HomeOffset(syx2000)
			/// </summary>
			private static void InitialParamCacheSystem()
			{
				//串列模組連線時的參數同步功能
				SyncSerialServoAndCnc();
				// Runs on the background thread, after SyncSerialServoAndCnc has pulled drive
				// values into the CNC; Kp and home offset changes in the CNC are handled from here
				// on. m_bServoDataReady must be set before GetAbsUsageAxesID, because isAbsUsage
				// returns false until it is.
				CncEvent.CncParamChanged += new EventHandler(CncParamChanged);

				ConstructCacheByPortList(AxesPortNoList);
				ConstructCacheByPortList(SpindlePortNoList);
				m_bServoDataReady = true;
				m_bAbsUsage = (GetAbsUsageAxesID().Count > 0);
			}

			/// <summary>
			/// Creates a cache for each ready port in the list. Ports that are not ready get no
			/// cache, so cache reads for them fail.
			/// </summary>
			private static void ConstructCacheByPortList(List<int> nPortList)
			{
				for (int i = 0; i < nPortList.Count; ++i)
				{
					int nPortNo = nPortList[i];
					if (isReady(nPortNo))
					{
						m_CacheData[nPortNo] = new SerialServoCacheData(nPortNo);
					}
				}
			}

			/// <summary>
			/// Read Home Abs Flag for M2 only
			/// </summary>
			/// <returns></returns>
			private static List<int> GetAbsUsageAxesID()
			{
				// Maps each 1-based ID in Axis.SupportAbsAxesID to its port. It clears and refills
				// the shared m_AbsUsageAxesID and returns that same list.
				m_AbsUsageAxesID.Clear();

				for (int i = 0; i < Axis.SupportAbsAxesID.Count; ++i)
				{
					int nPortID = Machine.Param.AxisCorrespond[Axis.SupportAbsAxesID[i] - 1];
					if (isAbsUsage(nPortID))
					{
						m_AbsUsageAxesID.Add(Axis.SupportAbsAxesID[i]);
					}
				}

				return m_AbsUsageAxesID;
			}


			private static List<int> GetM3AbsUsageAxesID()
			{
				m_AbsUsageAxesID.Clear();
				for (int i = 0; i < Axis.SupportAbsAxesID.Count; ++i)
				{
					if (isM3AbsUsage(Axis.SupportAbsAxesID[i]))
					{
						m_AbsUsageAxesID.Add(Axis.SupportAbsAxesID[i]);
					}
				}

				return m_AbsUsageAxesID;
			}

			/// <summary>
			/// YEA types read cached index 8194 subindex 2 and count as absolute when bit 0x0100 is
			/// clear. syx2000 reads cached index 8515 subindex 4 and counts when it is above zero.
			/// A port that is not ready, or caches not yet built, give false.
			/// </summary>
			private static bool isAbsUsage(int nPortID)
			{
				bool isAbsUsage = false;
				int nCacheIndx = 0;
				int absUsage = 0;

				if (!isReady(nPortID))
				{
					return isAbsUsage;
				}

				if (!m_bServoDataReady)
				{
					return isAbsUsage;
				}

				ServoVendorID VendorID = m_VendorIdByPort[nPortID];

				switch (VendorID)
				{
					case ServoVendorID.YEA10:
					case ServoVendorID.YEA11:
					case ServoVendorID.YEA12:
						{
							nCacheIndx = GetCacheListIndex(nPortID, 8194, 2);
							ReadData(nPortID, nCacheIndx, ref absUsage);
							if ((absUsage & 0x0100) == 0)
							{
								isAbsUsage = true;
							}
						}
						break;
					case ServoVendorID.syx2000:
						{
							nCacheIndx = GetCacheListIndex(nPortID, 8515, 4);
							ReadData(nPortID, nCacheIndx, ref absUsage);
							if (absUsage > 0)
							{
								isAbsUsage = true;
							}
						}
						break;
					default:
						break;
				}

				return isAbsUsage;
			}

			/// <summary>
			/// The kernel returns one vendor code per axis starting at index 0; it is stored at i +
			/// 1, so m_VendorIDByAxis is 1-based. The list keeps one entry per distinct usable
			/// vendor, holding the first 0-based axis seen with that vendor and its parameter
			/// capacity.
			/// </summary>
			private static void QueryAxesVenderID()
			{
				int[] num = null;
				num = Calleno.OpenCNC.SerialServo.AxisParamGetTypeOfChArray();

				for (int i = 0; i < num.Length; ++i)
				{
					m_VendorIDByAxis[i + 1] = (EVendorID)num[i];

					if (m_VendorIDByAxis[i + 1] != EVendorID.Unavailable
						&& m_VendorIDByAxis[i + 1] != EVendorID.Unknown
						&& m_VendorIDByAxis[i + 1] != EVendorID.WrongPort)
					{
						VendorInfo VendorInfo = new VendorInfo();
						if (m_AxisVendorList.Count == 0)
						{
							VendorInfo.VendorID = m_VendorIDByAxis[i + 1];
							VendorInfo.nAxisID = i;
							VendorInfo.nParamCapacity = Calleno.OpenCNC.SerialServo.AxisParamGetCapacity(i);
							m_AxisVendorList.Add(VendorInfo);
						}
						else
						{
							bool isExist = false;
							for (int j = 0; j < m_AxisVendorList.Count; j++)
							{
								if (m_AxisVendorList[j].VendorID == m_VendorIDByAxis[i + 1])
								{
									isExist = true;
									break;
								}
							}
							if (!isExist)
							{
								VendorInfo.VendorID = m_VendorIDByAxis[i + 1];
								VendorInfo.nAxisID = i;
								VendorInfo.nParamCapacity = Calleno.OpenCNC.SerialServo.AxisParamGetCapacity(i);
								m_AxisVendorList.Add(VendorInfo);
							}
						}
					}
				}
			}

			/// <summary>
			/// nAxisID is 1-based, and the kernel calls take nAxisID - 1. hgr, hdr and slm read
			/// parameter 2 and count when bit 0x0100 is clear; era reads parameter 2308 and counts
			/// above zero.
			/// </summary>
			private static bool isM3AbsUsage(int nAxisID)
			{
				bool isAbsUsage = false;
				int absUsage = 0;

				EVendorID VendorID = m_VendorIDByAxis[nAxisID];
				switch (VendorID)
				{
					case EVendorID.hgr:
					case EVendorID.hdr:
					case EVendorID.slm:
						ParamGetValue(nAxisID - 1, 2, ref absUsage);
						isAbsUsage = (absUsage & 0x0100) == 0;
						break;
					case EVendorID.era:
						ParamGetValue(nAxisID - 1, 2308, ref absUsage);
						if (absUsage > 0)
						{
							isAbsUsage = true;
						}
						break;
					default:
						break;
				}

				return isAbsUsage;
			}

			/// <summary>
			/// Only parameter 3904 needs a reload; the 400 ms sleep here runs before that reload.
			/// </summary>
			private static bool isNeedReload(int nParamNo)
			{
				switch (nParamNo)
				{
					case 3904:
						Thread.Sleep(400);
						return true;
					default:
						return false;
				}
			}

			#region "Standardization - Kp & Home Offset"

			/// <summary>
			/// YEA Kp object: index 0x2102, subindex 2.
			/// </summary>
			private static bool isM2YaskawaKpParam(int nIndex, int nSubIndex)
			{
				if (nIndex != M2PARAM_YAS_POSLOOPGAIN)
				{
					return false;
				}

				if (nSubIndex != 2)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// syx2000 Kp object: index 0x20C9, subindex 4.
			/// </summary>
			private static bool isM2CallenoKpParam(int nIndex, int nSubIndex)
			{
				if (nIndex != M2PARAM_SYN_POSLOOPGAIN)
				{
					return false;
				}

				if (nSubIndex != 4)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// syx2000 spindle home offset object: index 0x226C, subindex 4.
			/// </summary>
			private static bool isM2CallenoSpdHomeOffsetParam(int nIndex, int nSubIndex)
			{
				if (nIndex != M2PARAM_SYN_SPD_HOMEOFFSET)
				{
					return false;
				}

				if (nSubIndex != 4)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// 儲存執行速度命令平滑值，歸零位置之位置偏差值補償量，JOG軸速度，絕對值猗窩
			/// </summary>
			///
			private static void SaveCallenoParam(int nPortID)
			{
				// The save is written only while the CNC is Off, and the write goes through
				// WriteData's state polling. In any other status the operator only gets a message.
				if (Cnc.State.CncStatus == ECncStatus.Off)
				{
					WriteData(nPortID, M2PARAM_SYN_SAVE, 4, 1);
				}
				else
				{
					ShowMessageBox.Show(ResMap.Lookup("MMI::ParamSync::CALLENO::Save"));
				}
			}
			#endregion "Standardization - Kp & Home Offset"

			#region "Synchronization - Kp & Home Offset"


			/// <summary>
			/// PanelAdjust開啟時的參數同步功能
			/// </summary>
			private static void SyncSerialServoAndCnc()
			{
				// Kp values are synced first, then spindle home offsets; each step ends with
				// Param.Refresh.
				SyncAllAxisKpFromServo();
				SyncSpdHomeOffsetFromServo();
			}

			/// <summary>
			/// For each axis 1..16 with a readable servo Kp, writes servo / 10 into CNC parameter
			/// 180 + axis; for example, servo 437 on axis 1 puts 43 into parameter 181.
			/// </summary>
			private static void SyncAllAxisKpFromServo()
			{
				int nServoKp = NOT_EXIST;
				int nCncKp = 40;
				for (int nAxisID = 1; nAxisID <= MAX_SerialAxesNum; ++nAxisID)
				{
					nServoKp = GetServoKpValuebyAxisID(nAxisID);
					if (nServoKp != NOT_EXIST)
					{
						nCncKp = StanderlizeKpParamValue(StandlizeType.Set, nAxisID, nServoKp);
						Cnc.Param[CNCPARAM_AXIS_KP + nAxisID] = nCncKp;
					}
				}
				Machine.Param.Refresh();
			}

			/// <summary>
			/// A CNC Kp of 1000 or more is divided by 1000 and written back without touching the
			/// drive (45000 becomes 45). Otherwise the CNC value times 10 is compared with the
			/// servo value and written only when they differ: CNC 45 gives 450, which against servo
			/// 437 is written.
			/// </summary>
			private static void SyncServoKpFromCnc(int nAxisID)
			{
				int nServoKp = GetServoKpValuebyAxisID(nAxisID);
				if (nServoKp == NOT_EXIST)
				{
					return;
				}

				int nCncKp = Cnc.Param[CNCPARAM_AXIS_KP + nAxisID];
				if (nCncKp >= 1000)
				{
					Cnc.Param[CNCPARAM_AXIS_KP + nAxisID] = nCncKp / 1000;
					return;
				}
				nCncKp = StanderlizeKpParamValue(StandlizeType.CNCGet, nAxisID, nCncKp);
				if (nCncKp == nServoKp)
				{
					return;
				}
				else
				{
					SetServoKpValuebyAxisID(nAxisID, nCncKp);
				}
			}

			/// <summary>
			/// The axis is 1-based. Ports outside 1..16 and vendors other than YEA or syx2000 give
			/// -1. The read goes to the drive and refreshes the cache when one exists.
			/// </summary>
			private static int GetServoKpValuebyAxisID(int nAxisID)
			{
				int nPortID = Machine.Param.AxisCorrespond[nAxisID - 1];
				if (nPortID < 1 || nPortID > MAX_SerialAxesNum)
				{
					return NOT_EXIST;
				}

				int nKpValue = NOT_EXIST;
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				switch (VendorID)
				{
					case ServoVendorID.YEA10:
					case ServoVendorID.YEA11:
					case ServoVendorID.YEA12:
						if (ReadData(nPortID, M2PARAM_YAS_POSLOOPGAIN, 2, ref nKpValue))
						{
							return nKpValue;
						}
						break;
					case ServoVendorID.syx2000:
						if (ReadData(nPortID, M2PARAM_SYN_POSLOOPGAIN, 4, ref nKpValue))
						{
							return nKpValue;
						}
						break;
					default:
						break;
				}
				return NOT_EXIST;
			}

			/// <summary>
			/// A syx2000 write is followed by a save request; YEA writes are not.
			/// </summary>
			private static void SetServoKpValuebyAxisID(int nAxisID, int Value)
			{
				int nPortID = Machine.Param.AxisCorrespond[nAxisID - 1];
				if (nPortID < 1 || nPortID > MAX_SerialAxesNum)
				{
					return;
				}
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				switch (VendorID)
				{
					case ServoVendorID.YEA10:
					case ServoVendorID.YEA11:
					case ServoVendorID.YEA12:
						WriteData(nPortID, M2PARAM_YAS_POSLOOPGAIN, 2, Value);
						break;
					case ServoVendorID.syx2000:
						WriteData(nPortID, M2PARAM_SYN_POSLOOPGAIN, 4, Value);
						SaveCallenoParam(nPortID);
						break;
					default:
						break;
				}
			}

			/// <summary>
			/// Handles at most one change per call: a Kp change takes precedence, and the home
			/// offset check runs only when no Kp tracker changed.
			/// </summary>
			private static void CncParamChanged(object sender, EventArgs e)
			{
				int nKpAxisID = Machine.Param.CncKpChange_isChange();
				if (nKpAxisID != NOT_EXIST)
				{
					SyncServoKpFromCnc(nKpAxisID);
					return;
				}

				int nHomeSpdID = Machine.Param.SpdHomeOffset_isChange();
				if (nHomeSpdID != NOT_EXIST)
				{
					SetCallenoSpdHomeOffsetFromCnc(nHomeSpdID);
					return;
				}
			}

			/// <summary>
			/// For each spindle in SpindleIdList, copies the syx2000 home offset into CNC parameter
			/// 1770 + spindle number.
			/// </summary>
			private static void SyncSpdHomeOffsetFromServo()
			{
				int nServoHomeOffset = NOT_EXIST;
				for (int i = 0; i < SpindleIdList.Count; ++i)
				{
					nServoHomeOffset = GetCallenoSpdHomeOffsetFromServo(SpindleIdList[i]);
					if (nServoHomeOffset != NOT_EXIST)
					{
						Cnc.Param[CNCPARAM_SPD_HOMEOFFSET + SpindleIdList[i]] = nServoHomeOffset;
					}
				}
				Machine.Param.Refresh();
			}

			private static int GetCallenoSpdHomeOffsetFromServo(int nSpindleID)
			{
				// Spindle number leads to AxisSpindle (a 1-based axis), then AxisCorrespond, then
				// the port. For example, spindle 1 with AxisSpindle[0] = 4 and AxisCorrespond[3] =
				// 5 reads port 5.
				int nPortID = Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[nSpindleID - 1] - 1];
				if (nPortID < 1 || nPortID > MAX_SerialAxesNum)
				{
					return NOT_EXIST;
				}
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				if (VendorID != ServoVendorID.syx2000)
				{
					return NOT_EXIST;
				}

				int nOffsetValue = 0;
				if (ReadData(nPortID, M2PARAM_SYN_SPD_HOMEOFFSET, 4, ref nOffsetValue))
				{
					return nOffsetValue;
				}

				return NOT_EXIST;
			}

			private static void SetCallenoSpdHomeOffsetFromCnc(int nSpindleID)
			{

				// Writes the CNC home offset to the drive, and requests a save, only when it
				// differs from what the drive reports.
				int nPortID = Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[nSpindleID - 1] - 1];
				if (nPortID < 1 || nPortID > MAX_SerialAxesNum)
				{
					return;
				}
				ServoVendorID VendorID = m_VendorIdByPort[nPortID];
				if (VendorID != ServoVendorID.syx2000)
				{
					return;
				}
				int nServoHomeOffset = GetCallenoSpdHomeOffsetFromServo(nSpindleID);
				int nCncHomeOffset = Cnc.Param[CNCPARAM_SPD_HOMEOFFSET + nSpindleID];

				if (nCncHomeOffset == nServoHomeOffset)
				{
					return;
				}
				else
				{
					WriteData(nPortID, M2PARAM_SYN_SPD_HOMEOFFSET, 4, nCncHomeOffset);
					SaveCallenoParam(nPortID);
				}
			}

			#endregion "Synchronization - Kp & Home Offset"

			#region "Find PortNo & AxesNames & ID"
			/// <summary>
			/// axes 1~20, axesId 1~8
			/// </summary>
			/// <returns></returns>
			private static List<int> GetAxesPortNoList()
			{
				// Collects the ports of enabled axes whose port is ready, leaving out axes that
				// SpindleIdList marks as spindle axes; SpindleIdList must already be built.
				List<int> AxesPortNoList = new List<int>();
				for (int axesId = 0; axesId < MAX_SerialAxesNum; ++axesId)
				{
					int PortNum = Machine.Param.AxisCorrespond[axesId];
					if (Machine.Axis.isEnable(axesId) && isReady(PortNum))
					{
						bool isSpindle = false;
						for (int j = 0; j < SpindleIdList.Count; ++j)
						{
							if ((axesId + 1) == Machine.Param.AxisSpindle[SpindleIdList[j] - 1]
								&& m_VendorIdByPort[axesId] != ServoVendorID.WrongPort)
							{
								isSpindle = true;
								break;
							}
						}
						if (!isSpindle)
						{
							AxesPortNoList.Add(Machine.Param.AxisCorrespond[axesId]);
						}
					}
				}

				return AxesPortNoList;
			}
			/// <summary>
			/// Same filter as GetAxesPortNoList, but returns 1-based axis numbers.
			/// </summary>
			private static List<int> GetAxesIdList()
			{
				List<int> AxesIdList = new List<int>();
				for (int i = 0; i < MAX_SerialAxesNum; ++i)
				{
					int PortNum = Machine.Param.AxisCorrespond[i];
					if (Machine.Axis.isEnable(i) && isReady(PortNum))
					{
						bool isSpindle = false;
						for (int j = 0; j < SpindleIdList.Count; ++j)
						{
							if ((i + 1) == Machine.Param.AxisSpindle[SpindleIdList[j] - 1])
							{
								isSpindle = true;
								break;
							}
						}
						if (!isSpindle)
						{
							AxesIdList.Add((i + 1));
						}
					}
				}

				return AxesIdList;
			}

			/// <summary>
			/// Ports of spindles that have a motor type, an axis and a ready port. GetSpindleIdList
			/// applies the same test, so the two lists stay aligned.
			/// </summary>
			private static List<int> GetSpindlePortNoList()
			{
				List<int> SpindlePortNoList = new List<int>();
				for (int i = 0; i < 6; ++i)
				{
					if (Machine.Param.SpindleMotorType[i] > 0 &&
						Machine.Param.AxisSpindle[i] > 0)
					{
						int PortNum = Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[i] - 1];
						if (isReady(PortNum))
						{
							SpindlePortNoList.Add(PortNum);
						}
					}
				}
				return SpindlePortNoList;
			}
			private static List<int> GetSpindleIdList()
			{
				List<int> SpindleIdList = new List<int>();
				for (int i = 0; i < 6; ++i)
				{
					if (Machine.Param.SpindleMotorType[i] > 0 &&
						Machine.Param.AxisSpindle[i] > 0)
					{
						int PortNum = Machine.Param.AxisCorrespond[Machine.Param.AxisSpindle[i] - 1];
						if (isReady(PortNum))
						{
							SpindleIdList.Add(i + 1);
						}
					}
				}
				return SpindleIdList;
			}

			/// <summary>
			/// AxisSpindle for each spindle, or 0 where no motor type is set.
			/// </summary>
			private static int[] GetAxisSpindleArray()
			{
				int[] AxisSpindleArray = new int[6];
				for (int i = 0; i < 6; ++i)
				{
					if (Machine.Param.SpindleMotorType[i] == 0)
					{
						AxisSpindleArray[i] = 0;
					}
					else
					{
						AxisSpindleArray[i] = Machine.Param.AxisSpindle[i];
					}
				}
				return AxisSpindleArray;
			}

			/// <summary>
			/// The constructor builds these lists; they are null until it runs.
			/// </summary>
			public static List<int> SpindlePortNoList = null;
			public static List<int> SpindleIdList = null;
			public static List<int> AxesPortNoList = null;
			public static List<int> AxesIdList = null;
			/// <summary>
			/// Shared result of GetAbsUsageAxesID and GetM3AbsUsageAxesID; each call clears and
			/// refills it.
			/// </summary>
			public static List<int> m_AbsUsageAxesID = new List<int>();
			public static int[] AxisSpindleArray = new int[6];

			#endregion "Find PortNo & AxesNames & ID"
			#endregion "Private Method"

			#region "Member Variables"

			/// <summary>
			/// Indexed by port number 0..20; only ports 1..16 are ever queried or accepted by
			/// isReady.
			/// </summary>
			private static readonly ServoVendorID[] m_VendorIdByPort = new ServoVendorID[21];
			private static List<AxisInfo> m_AllAxesInfo = new List<AxisInfo>();
			#endregion "Member Variables"

			#region "Serial Servo Variables"

			/// <summary>
			/// Highest port number covered by the cache array.
			/// </summary>
			private const int m_nMAX_PORT = 20;
			// M2 YEA,yea,era Param Index
			private const int M2PARAM_YAS_POSLOOPGAIN = 0x2102; //8450
			// M2syx Param Index
			private const int M2PARAM_SYN_POSLOOPGAIN = 0x20C9; //8393
			private const int M2PARAM_SYN_SPD_HOMEOFFSET = 0x226C;//8812
			private const int M2PARAM_SYN_SAVE = 0x27EE; //10222
			private const int M2PARAM_SYN_AUTHORITY = 0x27EF; //10223
			private const int M2PARAM_SYN_RESET = 0x27F1; //10225
			private const int DATA_SIZE_4 = 4;
			private const int DATA_SIZE_2 = 2;
			/// <summary>
			/// Spindle n's home offset is CNC parameter 1770 + n (1771..1776), the block Param
			/// tracks.
			/// </summary>
			private const int CNCPARAM_SPD_HOMEOFFSET = 1770;
			/// <summary>
			/// Axis n's Kp is CNC parameter 180 + n (181..196), the same block Param.AxisKp reads.
			/// </summary>
			private const int CNCPARAM_AXIS_KP = 180;

			/// <summary>
			/// Main Cache Data
			/// Record Current Data To Cache
			/// </summary>
			private static SerialServoCacheData[] m_CacheData = new SerialServoCacheData[m_nMAX_PORT + 1];

			/// <summary>
			/// Indexed 1..16 by axis number; slot 0 is not used.
			/// </summary>
			private static readonly EVendorID[] m_VendorIDByAxis = new EVendorID[MAX_SerialAxesNum + 1];
			/// <summary>
			/// One entry per distinct CiA402 vendor, filled by QueryAxesVenderID.
			/// </summary>
			private static List<VendorInfo> m_AxisVendorList = new List<VendorInfo>();
			#endregion "Serial Servo Variables"
		}
		#endregion "Serial Servo"

		#region "Class Spindle"
		/// <summary>
		/// Per-spindle access to PLC registers; Machine creates instances for indices 0..5.
		/// </summary>
		public class Spindle
		{
			#region "Constructor"

			internal Spindle(int nSpindleID)
			{
				m_nSpindleID = nSpindleID;
			}

			#endregion "Constructor"

			#region "Static Member Function"

			/// <summary>
			/// Spindle i's off state is bit i + 1 of R582, so spindle index 0 tests mask 2 and
			/// index 1 tests mask 4. The result is stored at index AxisSpindle[i]. Spindles whose
			/// axis is outside 1..16 are skipped.
			/// </summary>
			public static void Off_StatusUpdate()
			{
				if (Machine.isNoSpindleAxis)
				{
					return;
				}
				int axisID;
				int spindleAxisID; ;
				for (int i = 0; i < Num; i++)
				{
					spindleAxisID = Machine.Param.AxisSpindle[i];
					if (spindleAxisID > 0 && spindleAxisID <= MAX_SerialAxesNum)
					{
						axisID = 1 << (i + 1);
						Off_StatusInAxisID[spindleAxisID] = ((axisID & Cnc.PLC.RRegister[582]) > 0);
					}
				}
			}
			/// <summary>
			/// 取得主軸馬達負載
			/// </summary>
			public int LoadingRate()
			{
				return LoadingRate(m_nSpindleID);
			}
			/// <summary>
			/// Absolute value of R(5141 + id); the id here is 0-based, as the constructor stores
			/// it.
			/// </summary>
			public static int LoadingRate(int nSpindleID)
			{
				return Math.Abs(Cnc.PLC.RRegister[5141 + nSpindleID]);
			}
			/// <summary>
			/// Each spindle's value is R(851+i) times the override percent, divided by 100 and
			/// clamped to 0..200. With CS_Ver 2, R15 is a step 1..8 mapped to 50..120 percent, and
			/// any other step gives 100; otherwise R15 is the percent itself. For example, CS_Ver 2
			/// with R15 = 3 gives 70 percent, so R851 = 150 gives 105.
			/// </summary>
			public static long[] GetSpindelVal()
			{
				long[] val = new long[6];
				long SpindleOverRidePerCent = Cnc.PLC.RRegister[15];
				long val_Constant = SpindleOverRidePerCent;

				if (Machine.Param.CS_Ver == 2)
				{
					if (SpindleOverRidePerCent < 1 || SpindleOverRidePerCent > 8)
					{
						val_Constant = 100;
					}
					else
					{
						val_Constant = m_nSpdOverRideMap[SpindleOverRidePerCent];
					}
				}

				long SpeedOverride = 0;
				for (int i = 0; i < Spindle.Num; i++)
				{
					SpeedOverride = val_Constant * Cnc.PLC.RRegister[851 + i] / 100;
					if (SpeedOverride < 0)
					{
						SpeedOverride = 0;
					}
					else if (SpeedOverride > 200)
					{
						SpeedOverride = 200;
					}
					val[i] = SpeedOverride;
				}
				return val;
			}
			#endregion "Static Member Function"

			#region "Static Member"
			/// <summary>
			/// Indexed by the AxisSpindle value (1..16), with slot 0 unused; updated by
			/// Off_StatusUpdate.
			/// </summary>
			public static bool[] Off_StatusInAxisID = new bool[MAX_SerialAxesNum + 1];
			/// <summary>
			/// Index 0 is never read, because steps outside 1..8 fall back to 100.
			/// </summary>
			private static long[] m_nSpdOverRideMap = new long[] {0,50,60,70,80,90,100,110,120 };
			#endregion "Static Member"

			#region "Member"
			private int m_nSpindleID;
			public const int Num = 6;
			#endregion "Member"

		}
		#endregion "Class Spindle"

		#region "Class Limit"

		/// <summary>
		/// GetLimitValue must run before the Input properties are read; until then they return 0.
		/// The inch properties return the same stored values as the metric ones.
		/// </summary>
		public class Limit
		{
			#region "Member"

			private static double m_Maxvalue;
			private static double m_Minvalue;
			#endregion "Member"

			#region "Function"

			public static void GetLimitValue()
			{
				m_Maxvalue = NormalizeLimitValue(Int32.MaxValue);
				m_Minvalue = NormalizeLimitValue(Int32.MinValue);
			}
			public static double InputMaxValue
			{
				get { return m_Maxvalue; }
			}
			public static double InputMinValue
			{
				get { return m_Minvalue; }
			}
			public static double InputInchMaxValue
			{
				get { return m_Maxvalue; }
			}
			public static double InputInchMinValue
			{
				get { return m_Minvalue; }
			}
            
			/// <summary>
			/// Scales an integer limit by the control precision: 1 divides by 100, 2 by 1000 and 3
			/// by 10000, and any other precision gives 0. Without SI units the result is then
			/// divided by 25.4. For example, Int32.MaxValue at precision 2 gives 2147483.647, or
			/// about 84546.6 in inch units.
			/// </summary>
			private static double NormalizeLimitValue(int Val)
			{
                double Value = 0;
                switch (Machine.Param.CtrlPrecision)
                {
                    //轉換->公式：公制:Prec1->100,Prec2->1000,Prec3->10000
                    case 1:
                        Value = Convert.ToDouble(Val) / 100;
                        break;
                    case 2:
                        Value = Convert.ToDouble(Val) / 1000;
                        break;
                    case 3:
                        Value = Convert.ToDouble(Val) / 10000;
                        break;
                    default:
                        break;
                }
				if (Machine.State.isSI_Unit == false)
					Value = Value / 25.4;
				
				return Value;
			}
			#endregion "Function"
		}
		#endregion "Class Limit"

		#endregion "SubClass"

		#region "MMI Hot Key"
		/// <summary>
		/// MMI 通用功能按鍵。
		/// </summary>
		public enum Keys
		{
			/// <summary>
			/// 復歸鍵。
			/// </summary>
			Reset = 233,
			Position = 234,
			Program = 235,
			GraphTeach = 236,
			Monitor = 237,
			Help = 238,
			Alarm = 239,
			Guidence = 240,
			Diagnosis = 241,
			Parameter = 242,
			Table = 243,
			/// <summary>
			/// The one key outside 233..243; isMMIHotKeys accepts it along with every key here
			/// except Reset.
			/// </summary>
			Offset = 194,
		}
		#endregion "MMI Hot Key"

		#region "Event Handler"
		#region "Serial Servo Events"
		/// <summary>
		/// The arguments are the port, object index, subindex, and the value sent to the drive.
		/// </summary>
		public delegate void SerialServoEventHandler(int nPortID, int nIndex, int nSubIndex, int nValue);

		/// <summary>
		/// Raised from WriteRawData, on the calling thread, after each successful drive write.
		/// </summary>
		public static event SerialServoEventHandler SerialParamChange = null;

		#endregion "Serial Servo Events"

		#endregion "Event Handler"

	}
	#endregion "Machine"

	namespace MachineEnum
	{
		/// <summary>
		/// Control type, parameter 3201 (Machine.Param.ControlType); Lathe_Nd is lathe type C.
		/// </summary>
		public enum EControlType
		{
			/// <summary>
			/// UnitMode.GetNcCode uses G70/G71 for 0 and 1, and G20/G21 for 2 and 3.
			/// </summary>
			Mill = 0,
			Lathe_TypeB = 1,
			Lathe_TypeA = 2,
			Lathe_Nd = 3
		}
	}
}
