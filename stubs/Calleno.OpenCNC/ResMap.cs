// Stand-in: the kernel's resource map; Locale is the language of the texts, kept in memory.
namespace Calleno.OpenCNC
{
    public static partial class ResMap
    {
        private static int m_nLocale;

        public static int Locale
        {
            get { return m_nLocale; }
            set { m_nLocale = value; }
        }
    }
}
