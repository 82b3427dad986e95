/*
 * Declares a contract for handling an event payload of type T.
 */
namespace HOPE5000.Data
{
    interface IEventArgs<T>
    {
        void OnEventTriggering(T e);
    }
}
