/*
 * Builds a provider through DBFactory, named by the second argument or else the default entry,
 * uploads the file named by the first argument, prints the result and disposes the provider.
 */
using System;
using System.Diagnostics;

namespace Project.Practice.DB.Example
{
    public static class Program
    {
        /// <summary>
        /// Example FILE [PROVIDER]: uploads FILE through the named provider, or the default one.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example FILE [PROVIDER]");
                return;
            }

            string name = args.Length > 1 ? args[1] : null;
            IDBProvider provider = (name == null) ? DBFactory.CreateProvider() : DBFactory.CreateProvider(name);
            bool result = provider.UploadFile(args[0]);
            Console.WriteLine("file: {0}, provider: {1}, uploaded: {2}", args[0], name ?? "(default)", result);

            // Registered just before Dispose, so the trace that Dispose writes reaches the
            // console, while traces from earlier calls do not.
            Trace.Listeners.Add(new ConsoleTraceListener());
            provider.Dispose();
        }
    }
}
