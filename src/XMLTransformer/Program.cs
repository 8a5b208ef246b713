/*
 * Starts the WinForms app. It first loads the embedded MSXML2 interop assembly and hooks
 * AssemblyResolve so that later references to that assembly are served from EmbeddedAssembly. It
 * then shows Form1 with the command-line arguments, or Form2 when none are given.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace XMLTransformer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            EmbeddedAssembly.Load("XMLTransformer.lib.Interop.MSXML2.dll", "Interop.MSXML2.dll");
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            if (args.Length > 0)
            {
                Application.Run(new Form1(args));
            }
            else
            {
                Application.Run(new Form2());
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return EmbeddedAssembly.Get(args.Name);
        }
    }
}
