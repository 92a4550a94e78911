// Stand-in: the kernel's key codes that the display, adjust and tuning classes use.
namespace Calleno.OpenCNC
{
    /// <summary>
    /// Codes of the panel's program keys that KeyBoard.CheckKeyEditProg keeps out of editing; they follow
    /// the MMI hot keys (Machine.Keys, 233..243).
    /// </summary>
    public enum Key
    {
        Avance = 244,
        Reculer = 245,
    }
}
