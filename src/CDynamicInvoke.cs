using System;
using System.Reflection;

/// <summary>
/// Thin reflection wrappers for loading and calling classes by name at runtime.
/// </summary>
internal class CDynamicInvoke
{
  public static Type GetType(string sAssemblyName, string sClassName)
  {
    Assembly assembly = Assembly.LoadFrom(sAssemblyName);
    Type[] types = assembly.GetTypes();
    for (int index = 0; index < types.Length; ++index)
    {
      Type type = types[index];
      // A suffix match: "Foo" also matches "MyFoo" and "Ns.Foo", and the first match in the array
      // GetTypes returns is taken. Null if none.
      if (type.IsClass && type.FullName.EndsWith(sClassName))
        return type;
    }
    return (Type) null;
  }

  public static object CreateInstance(Type pType, object[] aArgs)
  {
    return Activator.CreateInstance(pType, aArgs);
  }

  public static object InvokeMember(Type pType, object pInstance, string sMethodName, object[] aArgs)
  {
    return pType.InvokeMember(sMethodName, BindingFlags.InvokeMethod, (Binder) null, pInstance, aArgs);
  }
}
