// Stand-in for the game and its mod loader (console host): the program: options, the banner, then one command per line from standard input until quit or end of input.
using System;
using System.Globalization;
using System.Threading;

namespace Host;

public static class Program
{
    public static int Main(string[] args)
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        string data = "userdata";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/Host [-- --data DIR]");
                return 2;
            }
        }
        var session = new HostSession(data);
        session.Start();
        Console.WriteLine(session.Banner());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
            string output = session.Execute(line);
            if (output.Length > 0) Console.WriteLine(output);
        }
        session.Stop();
        return 0;
    }
}
