// Stand-in for the public template repository server and the latest-version address, run as a
// program: TemplateRepository.exe <folder> [<port>] serves <folder> on http://127.0.0.1:<port>/
// until standard input closes or a line is read.
using System;

namespace TemplateRepository
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: TemplateRepository.exe <folder> [<port>]");
                return 2;
            }

            using (var server = new RepositoryServer(args[0], args.Length == 2 ? int.Parse(args[1]) : 0))
            {
                server.Start();
                Console.WriteLine(server.Url);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
