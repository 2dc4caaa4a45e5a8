/*
 * Defines a two-value result code: SUCCESS is zero, FALSE is one.
 */
namespace CommonFiles
{
    public class ErrorClass
    {
        public enum error
        {
            SUCCESS = 0,
            FALSE = 1,
        }
    }
}
