using System;
using System.Reflection;

namespace PellaLor.Common.Reflection
{
  /// <summary>
  /// Finds methods and properties by name, public or not, and makes handlers that invoke them.
  /// </summary>
  public static class FastInvoke
  {
    private const BindingFlags AllMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// Returns the method of the given name, or null when there is none.
    /// </summary>
    public static MethodInfo GetMethodInfo(this Type type, string methodName)
    {
      return type.GetMethod(methodName, AllMembers);
    }

    /// <summary>
    /// Returns the property of the given name, or null when there is none.
    /// </summary>
    public static PropertyInfo GetPropertyInfo(this Type type, string propertyName)
    {
      return type.GetProperty(propertyName, AllMembers);
    }

    /// <summary>
    /// Returns a handler that calls the only method of the given name, or null when there is none.
    /// </summary>
    public static FastInvokeHandler GetMethodInvoker(this Type type, string methodName)
    {
      MethodInfo method = GetMethodInfo(type, methodName);
      return method == null ? null : GetInvoker(method);
    }

    public static FastInvokeHandler GetMethodInvoker(MethodInfo method)
    {
      return GetInvoker(method);
    }

    /// <summary>
    /// Returns a handler that calls the method with these parameter types, or null when there is none.
    /// </summary>
    public static FastInvokeHandler GetMethodInvoker(Type type, string methodName, Type[] parameterTypes)
    {
      MethodInfo method = type.GetMethod(methodName, AllMembers, null, parameterTypes, null);
      return method == null ? null : GetInvoker(method);
    }

    /// <summary>
    /// Returns a handler that reads the property, or null when it has no getter.
    /// </summary>
    public static FastInvokeHandler GetGetPropertyInfo(Type type, string propertyName)
    {
      PropertyInfo property = GetPropertyInfo(type, propertyName);
      MethodInfo getter = property == null ? null : property.GetGetMethod(true);
      return getter == null ? null : GetInvoker(getter);
    }

    private static FastInvokeHandler GetInvoker(MethodInfo method)
    {
      return delegate(object target, object[] parameters)
      {
        try
        {
          return method.Invoke(target, parameters);
        }
        catch (TargetInvocationException ex)
        {
          throw ex.InnerException;
        }
      };
    }
  }
}
