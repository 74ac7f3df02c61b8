/*
 * Mutable two-value holder whose fields can be reassigned after construction.
 */
namespace Torlara.Types
{
    internal class Pair<A, B>
    {
        internal A First;
        internal B Second;

        internal Pair(A first, B second)
        {
            First = first;
            Second = second;
        }
    }
}
