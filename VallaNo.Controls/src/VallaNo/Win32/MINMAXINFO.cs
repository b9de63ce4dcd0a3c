/*
 * Mirrors the Win32 MINMAXINFO structure, with its five POINT fields in native order.
 */
namespace VallaNo.Win32
{
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    };
}
