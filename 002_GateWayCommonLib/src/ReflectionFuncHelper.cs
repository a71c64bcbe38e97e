/*
 * Loads an assembly from a path and indexes its public types by full name in static Hashtables. It
 * then creates a named type from that index and invokes a method on it by name. ExecuteFunc runs
 * these steps in that order, and the type lookup depends on the type having been indexed by an
 * earlier load.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace GateWayCommonLib
{
    /// <summary>ReflectionFuncHelper.cs 的返回信息类，主要用于反射相关功能</summary>
    public class ReflectionFuncHelper
    {
        static Hashtable typeTable = new Hashtable();
        static Hashtable assemblyTable = new Hashtable();

        static Assembly LoadAssembly(string asmFile, bool isSafe = true)
        {
            if (string.IsNullOrEmpty(asmFile))
                return null;
            // A path that is already recorded returns null instead of the stored assembly, and
            // ExecuteFunc ignores the return value.
            if (assemblyTable.ContainsKey(asmFile))
                return null;
            Assembly asm;
            try
            {
                asm = GetAssemblyByFullPathFile(asmFile, isSafe);
            }
            catch
            {
                return null;
            }
            // The path is recorded before GetTypes runs, so if that call fails, later calls for
            // the same path skip indexing.
            assemblyTable.Add(asmFile, asm);
            Type[] types;
            try
            {
                types = asm.GetTypes();
            }
            catch
            {
                return null;
            }
            foreach (Type t in types)
            {
                // When two assemblies share a type name, the first one indexed is kept.
                if (t.IsPublic && !typeTable.ContainsKey(t.FullName))
                    typeTable.Add(t.FullName, t);
            }
            return asm;
        }

        static Assembly GetAssemblyByFullPathFile(string fullPathAsmFile, bool isSafe)
        {
            try
            {
                return isSafe
                    ? Assembly.LoadFrom(fullPathAsmFile)
                    : Assembly.UnsafeLoadFrom(fullPathAsmFile);
            }
            catch (IOException ex)
            { throw ex; }
            catch (Exception ex)
            { throw new Exception("加载程序集异常！", ex); }
        }
        static object CreateInstance(string typeName, object[] args)
        {
            if (typeName == null || typeName == string.Empty)
            {
                throw new InvalidCastException("类型不能为空。");
            }
            // className must be the namespace-qualified name of a public type in an assembly that
            // has already been indexed.
            Type type = (Type)typeTable[typeName];
            if (type == null)
                throw new Exception("未知类型:" + typeName);
            return CreateInstance(type, args);
        }

        public static object CreateInstance(Type type, object[] args)
        {
            try
            {
                // Case is ignored when matching the type name. When the constructor throws, the
                // inner exception is rethrown in place of the reflection wrapper.
                return type.Assembly.CreateInstance(type.FullName, true
                    , BindingFlags.Default, null, args, null, null);
            }
            catch (Exception ex)
            { throw ex.InnerException ?? ex; }
        }

        /// <summary>根据参数执行函数</summary>
        public static object ExecuteFunc(string dllPath, string className, string funcName, object[] funcParams)
        {
            LoadAssembly(dllPath, true);
            // Null args selects the parameterless constructor.
            object obj = CreateInstance(className, null);
            if (obj != null)
            {
                // funcParams must match the target method's parameters.
                return obj.GetType().InvokeMember(funcName, BindingFlags.InvokeMethod, null, obj, funcParams);
            }
            return null;
        }    
    }
}
