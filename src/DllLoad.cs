/*
 * Lets the program load libraries stored as byte arrays in its resources. LoadResourceDll hooks
 * AssemblyResolve, and when a library can't be found, the handler returns one already loaded under
 * the same name or loads it from the resources. The hook has to be in place before a bundled type
 * is first used.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace EVDANOR
{
    class DllLoad
    {
        public static void LoadResourceDll()
        {
           System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // A name such as "A.B, Version=1.0" becomes "A.B" here and then "A_B" below, the form
            // used to look up resources.
            string dllName = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");

            #region 为了解决特殊问题，当遇到表意的dll名称（带点号），可以将name中的点号转换为下横杠
            dllName = dllName.Replace(".", "_");
            #endregion

            // Requests for resource assemblies end in _resources after the replacement and are
            // declined.
            if (dllName.EndsWith("_resources")) return null;

            // A library that is already loaded is handed back, so that every request gets the
            // same copy and the same types.
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.Replace(".", "_") == dllName);
            if (loaded != null) return loaded;

            string entryName = Assembly.GetEntryAssembly().GetTypes()[0].Namespace;
            System.Resources.ResourceManager rm = new ResourceManager(entryName + ".Properties.Resources", Assembly.GetExecutingAssembly());

            //根据资源文件名获取资源的byte[]形式。
            byte[] bytes = (byte[])rm.GetObject(dllName);//赋给流
            if (bytes == null) return null;
            return System.Reflection.Assembly.Load(bytes);
        }
    }
}
