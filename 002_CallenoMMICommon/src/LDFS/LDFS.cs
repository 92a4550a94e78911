using System;
using System.Reflection;

namespace LDFS
{
    /// <summary>
    /// Customized the function 
    /// </summary>
    public class LDFS
    {
        /// <summary> 
        /// Invoke the dll file
        /// </summary> 
        private static Assembly MyAssembly;

        /// <summary>
        /// Load the dll file and get the desired method in the class and then invoke the method, and then return the object if any
        /// </summary>
        /// <param name="szlpFileName">dll file name</param>
        /// <param name="szNamespace">name space of the class</param>
        /// <param name="szClassName">domain type name of the class</param>
        /// <param name="szlpProcName">method name</param>
        /// <param name="ObjArray_Parameter">parameters array list</param>
        /// <returns>return object</returns>
        public object Invoke(String szlpFileName, String szNamespace, String szClassName, String szlpProcName, object[] ObjArray_Parameter)
        {
            // Loads the assembly on every call and overwrites the static MyAssembly, which all
            // instances share. The first type matching both namespace and name is used. GetMethod
            // looks up public methods by name only, so an overloaded name throws
            // AmbiguousMatchException, caught below. An instance is created with the parameterless
            // constructor even when the method is static.
            try
            {
                MyAssembly = Assembly.LoadFrom(szlpFileName);
                foreach (Type lpType in MyAssembly.GetTypes())
                {
                    if (lpType.Namespace == szNamespace)
                    {
                        if (lpType.Name == szClassName)
                        {
                            MethodInfo lpMethodInfo = lpType.GetMethod(szlpProcName);
                            if (lpMethodInfo != null)
                            {
                                object ObjBase = Activator.CreateInstance(lpType);
                                return lpMethodInfo.Invoke(ObjBase, ObjArray_Parameter);
                            }
                            else
                                Calleno.MMICommon.ShowMessageBox.Show("Dll Load Error !");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Calleno.MMICommon.ShowMessageBox.Show("Dll Load Error ! \n" + ex.Message);
            }
            // Boxed 0 is returned when no matching type or method is found or an exception was
            // shown.
            return 0;
        }
    }
}
