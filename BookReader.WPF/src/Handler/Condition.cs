/*
 * Generic predicate: a delegate that takes one T and returns a bool.
 */
namespace BookReader.WPF.Handler
{
    public delegate bool Condition<T>(T t);
}
