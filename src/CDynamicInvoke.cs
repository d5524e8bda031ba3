/*
 * Loads an assembly from a path and finds a class in it, then creates an instance and calls a
 * method on it by reflection. GetType supplies the Type that CreateInstance and InvokeMember take.
 */
using System;
using System.Reflection;

internal class CDynamicInvoke
{
  public static Type GetType(string sAssemblyName, string sClassName)
  {
    Assembly pAssembly = Assembly.LoadFrom(sAssemblyName);
    Type[] aTypes = pAssembly.GetTypes();
    for (int i = 0; i < aTypes.Length; ++i)
    {
      Type pType = aTypes[i];
      // The name is matched as a suffix, so "Foo" also matches "Bar.MyFoo". The first class in
      // GetTypes order wins, and null is returned when none matches.
      if (pType.IsClass && pType.FullName.EndsWith(sClassName))
        return pType;
    }
    return null;
  }

  public static object CreateInstance(Type pType, object[] aArgs)
  {
    return Activator.CreateInstance(pType, aArgs);
  }

  public static object InvokeMember(Type pType, object pInstance, string sMethodName, object[] aArgs)
  {
    return pType.InvokeMember(sMethodName, BindingFlags.InvokeMethod, null, pInstance, aArgs);
  }
}
