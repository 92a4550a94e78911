/*
 * Converts key codes between a packed 16-bit form, display text and simulated key presses.
 * ConvertFrom packs a Windows Forms Keys value into OPLogKeys by moving the Shift, Control and Alt
 * bits into bits 8–10, beside the low-byte key code. ConvertToString turns that packed value into
 * text such as "Sft+Ctr+5". ScriptToSendVKCode reads such text back and plays it through
 * keybd_event, and its prefixes and special key names are the upper-case forms of what
 * ConvertToString writes. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{    
    public static class OPLogKeysConverter
    {  
		/// <summary>
		/// Native keyboard-event call from Coredll.dll; each call posts one press or one release of
		/// the given virtual key.
		/// </summary>
		[DllImport("Coredll.dll", SetLastError = true)]
		static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        private const int KEYEVENTF_EXTENDEDKEY = 0x0001;
        private const int KEYEVENTF_KEYUP = 0x0002;
        /// <summary>
        /// A flags value of zero marks a press, and KEYEVENTF_KEYUP marks the release.
        /// </summary>
        private const int KEYEVENTF_KEYDOWN  = 0x0000;

        /// <summary>
        /// Packs a Keys or uint value: (temp &gt;&gt; 8) &amp; 0xff00 moves the modifier bits down
        /// and temp &amp; 0x00ff keeps the key code, so bits 8–15 of the input are dropped. For
        /// Keys.Control | Keys.A (0x20041), 0x20041 &gt;&gt; 8 is 0x200, the mask keeps 0x200, and
        /// OR 0x41 gives 0x0241. OPLogKeys or ushort values come back unchanged, and anything else,
        /// null included, gives OPLogKeys.None.
        /// </summary>
        public static OPLogKeys ConvertFrom(object value)
        {
            if (value is Keys || value is uint)
            {
                // A boxed Keys value is unboxed through its underlying int before it is widened to
                // uint.
                uint temp = value is uint ? (uint)value : (uint)(int)value;
                return (OPLogKeys)(ushort)((temp >> 8 & 0xff00) | (temp & 0x00ff));
            }
            if (value is OPLogKeys || value is ushort)
            {
                return (OPLogKeys)value;
            }
            return OPLogKeys.None;
        }
        /// <summary>
        /// Builds display text for a packed value: the modifier prefixes always come in the fixed
        /// order Sft+, Ctr+, Alt+, followed by a name for the low byte. For example, 0x0335 gives
        /// "Sft+Ctr+5" and 0x0462 gives "Alt+N2".
        /// </summary>
        public static string ConvertToString(OPLogKeys value)
        {
            string szTmp = "";
            // for HotKey
            if ((ushort)((ushort)value & 0x0100) == 0x0100)
                szTmp += "Sft+";
            if ((ushort)((ushort)value & 0x0200) == 0x0200)
                szTmp += "Ctr+";
            if ((ushort)((ushort)value & 0x0400) == 0x0400)
                szTmp += "Alt+";

            //for num
            ushort uVal = (ushort)((ushort)value & 0x00ff);
            // Only the low byte selects the key name. Digit keys 0x30–0x39 become "0"–"9" and
            // num-pad keys 0x60–0x69 become "N0"–"N9", and both return at once.
            if (uVal >= 0x0030 && uVal <= 0x0039) //normal  num key 
            {
                szTmp += (uVal - 0x0030).ToString();
                return szTmp;
            }
            else if (uVal >= 0x0060 && uVal <= 0x0069) //num-pad num key
            {
                szTmp += "N" + (uVal - 0x0060).ToString();
                return szTmp;
            }
            //For normal key
            switch((OPLogKeys)uVal)
            {
                case OPLogKeys.LControlKey://162
                    szTmp += "LCtrl";
                    break;
                case OPLogKeys.RControlKey: //163
                    szTmp += "RCtrl";
                    break;
                case OPLogKeys.LMenu: //164
                    szTmp += "LAlt";
                    break;
                case OPLogKeys.RMenu://165
                    szTmp += "RAlt";
                    break;
                case OPLogKeys.LShiftKey://160
                    szTmp += "LShift";
                    break;
                case OPLogKeys.RShiftKey://161
                    szTmp += "RShift";
                    break;
                case OPLogKeys.NumLock://144
                    szTmp += "NumL";
                    break;
                case OPLogKeys.Scroll://145
                    szTmp += "ScrL";
                    break;
                case OPLogKeys.CapsLock://20
                    szTmp += "CapL";
                    break;
                case OPLogKeys.Divide://111
                    szTmp += "N/";
                    break;
                case OPLogKeys.Multiply://106
                    szTmp += "N*";
                    break;
                case OPLogKeys.Subtract://109
                    szTmp += "N-";
                    break;
                case OPLogKeys.Add://107
                    szTmp += "N+";
                    break;
                case OPLogKeys.Decimal://110
                    szTmp += "N.";
                    break;
                case OPLogKeys.Oem1: // 186 keycode for ;:
                    szTmp += ";";
                    break;
                case OPLogKeys.Oemplus:
                    szTmp += "+";
                    break;
                case OPLogKeys.Oemcomma: // 188
                    szTmp += ",";
                    break;
                case OPLogKeys.OemMinus: // 189
                    szTmp += "-";
                    break;
                case OPLogKeys.OemPeriod: // 190
                    szTmp += ".";
                    break;
                case OPLogKeys.OemQuestion: // 191
                    szTmp += "/";
                    break;
                case OPLogKeys.Oemtilde: // 192
                    szTmp += "`";
                    break;
                case OPLogKeys.Oem4:  // 219
                    szTmp += "[";
                    break;
                case OPLogKeys.OemPipe: // 220
                    szTmp += @"\";
                    break;
                case OPLogKeys.Oem6: // 221
                    szTmp += "]";
                    break;
                case OPLogKeys.Oem7: // 222
                    szTmp += '\'';
                    break;
                case OPLogKeys.ControlKey:
                    szTmp += "CtrlKey";
                    break;
                case OPLogKeys.Menu:
                    szTmp += "AltKey";
                    break;
                case OPLogKeys.ShiftKey:
                    szTmp += "ShiftKey";
                    break;
                // F11 is written as "FenuNext", which is the name ScriptToSendVKCode maps back to
                // F11.
                case OPLogKeys.F11:
                    szTmp += "FenuNext";
                    break;
                // Codes with no case here use the OPLogKeys member name, which the Enum.Parse
                // fallback in ScriptToSendVKCode reads back without regard to case.
                default:
                    try
                    {
                        szTmp += ((OPLogKeys)uVal).ToString();
                    }
                    catch 
                    {
                        szTmp += string.Format(@"Kx{0,02:X}", uVal);
                    }
                    break;
            }
            return szTmp;
        }

		/// <summary>
		/// Parses a key script such as "Ctr+N5" and sends that key. The script is upper-cased, the
		/// first "SFT+", "CTR+" and "ALT+" found are each stripped and remembered, and what is left
		/// must name exactly one key. If the rest matches neither a case below nor an OPLogKeys
		/// member, nothing is sent and the method returns false; a null script throws at ToUpper.
		/// </summary>
		public static bool ScriptToSendVKCode(string szScript)
		{
			szScript = szScript.ToUpper();
            bool isShift    = false;
            bool isControl  = false;
            bool isAlt      = false;
			int nIndex = -1;
            OPLogKeys VKCode = OPLogKeys.None;
			// Only the first occurrence of each prefix is removed, and the prefixes may stand
			// anywhere in the string: "ALT+SFT+ESC" loses "SFT+" at index 4, then "ALT+" at index
			// 0, leaving "ESC" with Shift and Alt set.
			nIndex = szScript.IndexOf("SFT+");
			if (nIndex > -1)
			{
				isShift = true;
				szScript = szScript.Remove(nIndex, 4);
			}
			nIndex = szScript.IndexOf("CTR+");
			if (nIndex > -1)
			{
				isControl = true;
				szScript = szScript.Remove(nIndex, 4);
			}
			nIndex = szScript.IndexOf("ALT+");
			if (nIndex > -1)
			{
				isAlt = true;
				szScript = szScript.Remove(nIndex, 4);
			}			
			// Matching is exact on the upper-cased text, so the cases are the upper-case forms of
			// ConvertToString output, plus ESC, PAGE UP, PAGE DOWN and DEL.
			switch (szScript)
			{
				//Number
				case "0":
					VKCode = OPLogKeys.D0;
					break;
				case "1":
					VKCode = OPLogKeys.D1;
					break;
				case "2":
					VKCode = OPLogKeys.D2;
					break;
				case "3":
					VKCode = OPLogKeys.D3;
					break;
				case "4":
					VKCode = OPLogKeys.D4;
					break;
				case "5":
					VKCode = OPLogKeys.D5;
					break;
				case "6":
					VKCode = OPLogKeys.D6;
					break;
				case "7":
					VKCode = OPLogKeys.D7;
					break;
				case "8":
					VKCode = OPLogKeys.D8;
					break;
				case "9":
					VKCode = OPLogKeys.D9;
					break;
				case "N0":
					VKCode = OPLogKeys.NumPad0;
					break;
				case "N1":
					VKCode = OPLogKeys.NumPad1;
					break;
				case "N2":
					VKCode = OPLogKeys.NumPad2;
					break;
				case "N3":
					VKCode = OPLogKeys.NumPad3;
					break;
				case "N4":
					VKCode = OPLogKeys.NumPad4;
					break;
				case "N5":
					VKCode = OPLogKeys.NumPad5;
					break;
				case "N6":
					VKCode = OPLogKeys.NumPad6;
					break;
				case "N7":
					VKCode = OPLogKeys.NumPad7;
					break;
				case "N8":
					VKCode = OPLogKeys.NumPad8;
					break;
				case "N9":
					VKCode = OPLogKeys.NumPad9;
					break;
				//Function
				case "LCTRL":
					VKCode = OPLogKeys.LControlKey;
					break;
                case "RCTRL":
                    VKCode = OPLogKeys.RControlKey;
                    break;
                case "LALT":
                    VKCode = OPLogKeys.LMenu;
                    break;
                case "RALT":
                    VKCode = OPLogKeys.RMenu;
                    break;
                case "LSHIFT":
                    VKCode = OPLogKeys.LShiftKey;
                    break;
                case "RSHIFT":
                    VKCode = OPLogKeys.RShiftKey;
                    break;
                case "NUML":
                    VKCode = OPLogKeys.NumLock;
                    break;
                case "SCRL":
                    VKCode = OPLogKeys.Scroll;
                    break;
                case "CAPL":
                    VKCode = OPLogKeys.CapsLock;
                    break;
                case "N/":
                    VKCode = OPLogKeys.Divide;
                    break;
                case "N*":
                    VKCode = OPLogKeys.Multiply;
                    break;
                case "N-":
                    VKCode = OPLogKeys.Subtract;
                    break;
                case "N+":
                    VKCode = OPLogKeys.Add;
                    break;
                case "N.":
                    VKCode = OPLogKeys.Decimal;
                    break;
                case ";":
                    VKCode = OPLogKeys.Oem1;
                    break;
                case "+":
                    VKCode = OPLogKeys.Oemplus;
                    break;
                case ",":// 188
                    VKCode = OPLogKeys.Oemcomma;
                    break;
                case "-":// 189
                    VKCode = OPLogKeys.OemMinus;
                    break;
                case ".":// 190
                    VKCode = OPLogKeys.OemPeriod;
                    break;
                case "/":// 191
                    VKCode = OPLogKeys.OemQuestion;
                    break;
                case "`":// 192
                    VKCode = OPLogKeys.Oemtilde;
                    break;
                case "[":// 219
                    VKCode = OPLogKeys.Oem4;
                    break;
                case "\\":// 220
                    VKCode = OPLogKeys.OemPipe;
                    break;
                case "]":// 221
                    VKCode = OPLogKeys.Oem6;
                    break;
                case "'":// 222
                    VKCode = OPLogKeys.Oem7;
                    break;
                case "CTRLKEY":
                    VKCode = OPLogKeys.ControlKey;
                    break;
                case "ALTKEY":
                    VKCode = OPLogKeys.Menu;
                    break;
                case "SHIFTKEY":
                    VKCode = OPLogKeys.ShiftKey;
                    break;
                case "FENUNEXT":
                    VKCode = OPLogKeys.F11;// 122
                    break;
                case "ESC":
                    VKCode = OPLogKeys.Escape;
                    break;
                case "PAGE UP":
                    VKCode = OPLogKeys.PageUp;
                    break;
                case "PAGE DOWN":
                    VKCode = OPLogKeys.PageDown;
                    break;
                case "DEL":
                    VKCode = OPLogKeys.Delete;
                    break;

				// Any other text is parsed as an OPLogKeys member name, ignoring case. An empty or
				// unknown name lands in the catch and the call returns false.
				default:
					try
					{
                        VKCode = (OPLogKeys)Enum.Parse(typeof(OPLogKeys), szScript, true);
					}
					catch
					{
                        VKCode = OPLogKeys.None;
						return false;
					}
					break;
			}
            byte bKeyVal;
            try
            {
                // Only the low byte of the code is sent as the virtual key.
                bKeyVal = (byte)(ushort)VKCode;
            }
            catch
            {
                return false;
            }
            // Codes 0x41–0x5A are the letter keys A–Z, and Shift is forced for them, so a letter
            // is always sent shifted.
            if (bKeyVal >= 0x41 && bKeyVal <= 0x5a)
            {
                isShift = true;
            }
			// The modifiers go down in the order Shift, Control, Alt before the key is pressed and
			// released, and they are let go afterwards in that same order; 18 is the Alt virtual
			// key, the value of Keys.Menu. For "Ctr+N5" this sends Control down, NumPad5 down,
			// NumPad5 up, Control up.
			if (isShift)
				keybd_event((byte)Keys.ShiftKey, 0x00, KEYEVENTF_KEYDOWN, 0);
			if (isControl)
				keybd_event((byte)Keys.ControlKey, 0x00, KEYEVENTF_KEYDOWN, 0);
			if (isAlt)
                keybd_event(18, 0x00, KEYEVENTF_KEYDOWN, 0);
			keybd_event(bKeyVal, 0x00, KEYEVENTF_KEYDOWN, 0);
            keybd_event(bKeyVal, 0x00, KEYEVENTF_KEYUP, 0);
			if (isShift)
                keybd_event((byte)Keys.ShiftKey, 0x00, KEYEVENTF_KEYUP, 0);
			if (isControl)
                keybd_event((byte)Keys.ControlKey, 0x00, KEYEVENTF_KEYUP, 0);
			if (isAlt)
                keybd_event(18, 0x00, KEYEVENTF_KEYUP, 0);
			return true;
		}

	}
}
