/*
 * Starts the application after hooking assembly resolution, so dependency assemblies embedded as
 * manifest resources in this executable can be loaded from memory when the runtime cannot find
 * them on disk.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace PokayokeToolsSettings
{
    /// <summary>
    /// アプリケーションのエントリポイントクラスです
    /// </summary>
    public class Program
    {
        /// <summary>
        /// アプリケーションのエントリポイントです
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Registered before App.Main so the first load of an embedded dependency already finds
            // the handler.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            App.Main();
        }

        private static System.Reflection.Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = new AssemblyName(args.Name);

            var path = assemblyName.Name + ".dll";
            // A short name carries no culture part, and its CultureInfo is null.
            if (assemblyName.CultureInfo != null && !assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                // Satellite assemblies are looked up under their culture name; e.g. Lib with
                // culture ja-JP becomes ja-JP\Lib.dll.
                path = String.Format(@"{0}\{1}", assemblyName.CultureInfo, path);
            }
            Console.WriteLine("Resolve: "+ path);
            using (Stream stream = executingAssembly.GetManifestResourceStream(path))
            {
                // Null tells the runtime this handler has no such assembly, so normal load failure
                // follows.
                if (stream == null)
                    return null;

                var assemblyRawBytes = new byte[stream.Length];
                stream.Read(assemblyRawBytes, 0, assemblyRawBytes.Length);
                return Assembly.Load(assemblyRawBytes);
            }
        }
    }
}
