using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace EVDANOR
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            DllLoad.LoadResourceDll();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Run();
        }

        // FormMain's fields need Newtonsoft.Json, so FormMain is first named in a method of its
        // own that is compiled only after DllLoad's handler is attached.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Run()
        {
            Application.Run(new FormMain());
        }
    }
}
