// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): the device answers every call with a default (0, false, "", a fresh object) unless a caller installs Device to answer.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		// Answers a call on the device: (class name, member name, arguments) → value, or null for the default.
		public static Func<string, string, object[], object> Device;

		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Answer<T>(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Answer<T>(methodName, args);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Answer<object>(methodName, args);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>(fieldName, new object[0]);
		}

		public void Dispose()
		{
		}

		private T Answer<T>(string member, object[] args)
		{
			object answer = Device != null ? Device(className, member, args) : null;
			if (answer is T)
			{
				return (T)answer;
			}
			if (typeof(T) == typeof(string))
			{
				return (T)(object)string.Empty;
			}
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(className + "." + member);
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
