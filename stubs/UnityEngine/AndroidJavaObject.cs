// Stand-in for the Unity engine's bridge to Java. The device and the plug-in's Java side are not
// rebuilt: each call is written to standard output with its path and arguments and answers the
// default value; a field of type AndroidJavaObject answers a stand-in for that field.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private readonly string _path;

        public AndroidJavaObject(string path)
        {
            _path = path;
        }

        public void Call(string methodName, params object[] args)
        {
            Write("Call", methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Write("Call", methodName, args);
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Write("CallStatic", methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Write("CallStatic", methodName, args);
            return default(T);
        }

        public T Get<T>(string fieldName)
        {
            return Field<T>("Get", fieldName);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Field<T>("GetStatic", fieldName);
        }

        private T Field<T>(string kind, string fieldName)
        {
            Console.WriteLine($"[Android] {kind} {_path}.{fieldName}");
            return typeof(T) == typeof(AndroidJavaObject) ? (T) (object) new AndroidJavaObject(_path + "." + fieldName) : default(T);
        }

        private void Write(string kind, string methodName, object[] args)
        {
            Console.WriteLine($"[Android] {kind} {_path}.{methodName}({string.Join(", ", args.Select(Format))})");
        }

        private static string Format(object arg)
        {
            return arg is IEnumerable items && !(arg is string) ? "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]" : Convert.ToString(arg);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
