/*
 * Declares a delegate type for methods that take one message string and return nothing.
 */
namespace APIMid
{
    public delegate void AddMessageDelegate(string str);
}
