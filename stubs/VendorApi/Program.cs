// Stand-in for the vendor's sign-in, licence and threat-feed API, which cannot be had here.
using System;
using System.Threading;

namespace VendorApi
{
    /// <summary>
    /// Starts the stand-in API: VendorApi.exe PORT ACCOUNTS_JSON LISTS_FOLDER.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: VendorApi.exe PORT ACCOUNTS_JSON LISTS_FOLDER");
                Environment.Exit(2);
            }

            using (var server = new ApiServer(int.Parse(args[0]), args[1], args[2]))
            {
                server.Start();
                Console.WriteLine($"Stand-in API on http://127.0.0.1:{args[0]}/api/");
                new ManualResetEvent(false).WaitOne();
            }
        }
    }
}
