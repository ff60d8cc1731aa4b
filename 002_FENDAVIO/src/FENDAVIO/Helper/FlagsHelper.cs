/*
 * Bit-flag helpers for enum values that test, add and clear bits by converting through object to
 * int.
 */
namespace FENDAVIO.Helper
{
    public static class FlagsHelper
    {
        /// <summary>
        /// True when any bit of flag is present in flags, so a multi-bit flag matches on partial
        /// overlap and a zero flag never matches. The unboxing cast works only for int or enums
        /// backed by int.
        /// </summary>
        public static bool IsSet<T>(this T flag, T flags) where T : struct
        {
            int flagValue = (int)(object)flags;
            int checkValue = (int)(object)flag;
            return (flagValue & checkValue) != 0;
        }

        /// <summary>
        /// Set and Unset write the changed value back through the ref parameter.
        /// </summary>
        public static void Set<T>(T flag, ref T flags) where T : struct
        {
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;

            flags = (T)(object)(flagsValue | flagValue);
        }

        public static void Unset<T>(T flag, ref T flags) where T : struct
        {
            int flagsValue = (int)(object)flags;
            int flagValue = (int)(object)flag;

            flags = (T)(object)(flagsValue & ~flagValue);
        }
    }
}
