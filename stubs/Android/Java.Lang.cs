// Stand-in for the Java base types of the Android bindings (java.lang.Object, Throwable, Exception).
namespace Java.Lang
{
    public class Object
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }
}
