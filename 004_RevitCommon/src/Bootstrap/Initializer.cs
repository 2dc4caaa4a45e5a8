/*
 * Holds an internal static WarmUp method whose empty body makes calling it have no effect.
 */
namespace Bootstrap
{
    internal class Initializer
    {
        internal static void WarmUp()
        {
        }
    }
}
