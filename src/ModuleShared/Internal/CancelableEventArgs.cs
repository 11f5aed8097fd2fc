/*
 * Event data that carries a payload plus a Cancel flag handlers can set.
 */
namespace ModuleShared
{
    public class CancelableEventArgs<T> : EventArgs<T>
    {
        public bool Cancel { get; set; }
        public CancelableEventArgs(T data) : base(data)
        {
        }
    }
}
