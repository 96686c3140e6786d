// Stand-in for the outside ProjectBase framework's generic event arguments.
namespace ProjectBase.Utils
{
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
