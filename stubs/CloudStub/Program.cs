// Starts the stand-in server (see StubServer.cs):
//   CloudStub PORT [--account EMAIL:PASSWORD:FIRSTNAME:LASTNAME]... [--code CODE:EMAIL]... [--maintenance MESSAGE]
//                  [--proxy USER:PASSWORD]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CloudStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CloudStub PORT [--account EMAIL:PASSWORD:FIRSTNAME:LASTNAME]... [--code CODE:EMAIL]... [--maintenance MESSAGE] [--proxy USER:PASSWORD]");
                return 2;
            }
            var accounts = new List<Account>();
            var codes = new List<string[]>();
            string maintenance = null;
            string[] proxy = null;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--account":
                        var fields = args[i + 1].Split(':');
                        accounts.Add(new Account(fields[0], fields[1], fields[2], fields[3]));
                        break;
                    case "--code":
                        codes.Add(args[i + 1].Split(':'));
                        break;
                    case "--maintenance":
                        maintenance = args[i + 1];
                        break;
                    case "--proxy":
                        proxy = args[i + 1].Split(new[] { ':' }, 2);
                        break;
                }
            }
            var server = new StubServer(int.Parse(args[0]), accounts) { MaintenanceMessage = maintenance };
            foreach (var code in codes)
            {
                server.Codes[code[0]] = accounts.First(account => account.Email == code[1]);
            }
            if (proxy != null)
            {
                server.ProxyUserName = proxy[0];
                server.ProxyPassword = proxy[1];
            }
            server.Start();
            Console.WriteLine("CloudStub listening on http://127.0.0.1:{0}/", server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
