// Stands for Java's exception base as Xamarin.Android binds it (Java.Lang.Exception with PrintStackTrace).
using System;

namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }

        public void PrintStackTrace()
        {
            // Console.Error here; Java writes to System.err.
            Console.Error.WriteLine(GetType().FullName + ": " + Message);
            if (StackTrace != null)
            {
                Console.Error.WriteLine(StackTrace);
            }
        }
    }
}
