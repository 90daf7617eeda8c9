// Stand-in for UnityEngine.AndroidJavaObject/AndroidJavaClass and UnityException (Unity cannot run
// here): there is no Java VM, so reaching a Java class or object fails with an exception, which the
// game's callers catch.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public partial class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { throw new UnityException("No Java VM here: cannot create " + className); }
        protected AndroidJavaObject() { }

        public T GetStatic<T>(string fieldName) { throw new UnityException("No Java VM here"); }
        public void Call(string methodName, params object[] args) { throw new UnityException("No Java VM here"); }
        public T Call<T>(string methodName, params object[] args) { throw new UnityException("No Java VM here"); }
        public T CallStatic<T>(string methodName, params object[] args) { throw new UnityException("No Java VM here"); }
        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new UnityException("No Java VM here: cannot find class " + className); }
    }
}
