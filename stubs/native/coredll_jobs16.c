/* Stand-in: keybd_event, which CncMon's KEYCODE_ actions call (OPLogKeysConverter.ScriptToSendVKCode) to
 * press a key as the keyboard would (issue 16). No keyboard driver stands behind the stand-in: the key is
 * not sent, so the operator presses it (a restore goes on with its Items key after the file is chosen). */
#include "ce.h"

CE_API void keybd_event(unsigned char bVk, unsigned char bScan, unsigned int dwFlags, unsigned int dwExtraInfo)
{
}
