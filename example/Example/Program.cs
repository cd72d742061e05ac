using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// Creates the ASP.NET application domain for the site WebHmi (this program's bin folder lies in it)
    /// and runs the commands read from standard input, one a line, until the input ends.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            var host = Host.Create(site);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                Console.WriteLine("> " + line);
                Console.WriteLine(host.Run(line));
            }

            host.Shutdown();
        }
    }
}
