namespace Torlara
{
    internal static class Extensions
    {
        /// <summary>
        /// True for null and for a destroyed engine object.
        /// </summary>
        internal static bool IsNull(this object o)
        {
            return o == null || (o is UnityEngine.Object && (UnityEngine.Object)o == null);
        }

        internal static bool IsNotNull(this object o)
        {
            return !o.IsNull();
        }

        internal static bool IsFalse(this bool b)
        {
            return !b;
        }
    }
}
