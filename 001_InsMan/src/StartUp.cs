/*
 * Entry point that hooks assembly resolution before starting the WPF application. Referenced
 * libraries that cannot be found on disk can then be loaded from resources embedded in this
 * executable.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace InsMan
{
    public class StartUp
    {
        [STAThread]
        public static void Main()
        {
            // Attached before App.Main, so the handler is already in place when the first library
            // type is needed.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnResolveAssembly);
            App.Main();
        }

        private static Assembly? OnResolveAssembly(object? sender, ResolveEventArgs e)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();

            AssemblyName asmName = new AssemblyName(e.Name);
            string dllName = asmName.Name + ".dll";

            // Matches by suffix only, and the first resource name ending in the DLL file name is
            // used. With no match the handler returns null and the normal load failure follows.
            var resourceNames = thisAssembly.GetManifestResourceNames().Where(s => s.EndsWith(dllName));
            if (resourceNames.Any())
            {
                string resourceName = resourceNames.First();
                using (Stream stream = thisAssembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;

                    // The whole resource is read into memory and loaded from bytes. Read or
                    // image-format errors are logged and return null.
                    byte[] assemblyData = new byte[stream.Length];
                    try
                    {
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        return Assembly.Load(assemblyData);
                    }
                    catch (IOException msg)
                    {
                        InsMan.Cmn.Log.InstallStep(msg.Message, true);
                        return null;
                    }
                    catch (BadImageFormatException msg)
                    {
                        InsMan.Cmn.Log.InstallStep(msg.Message, true);
                        return null;
                    }

                }
            }

            return null;
        }
    }
}
