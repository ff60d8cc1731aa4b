using System;

namespace FENDAVIO.Model
{
    /// <summary>
    /// Global error state shared by every caller; nothing here resets foundError.
    /// </summary>
    public static class Messages
    {
        public static Boolean foundError;
        public static String ErrorMsg;
        public static String CurrentMsg;
    }
}
