/*
 * Entry point: the first argument picks the rpc, http or update example, which gets the remaining
 * arguments and whose return value becomes the exit code.
 */
using System;
using System.Linq;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var rest = args.Skip(1).ToArray();
            switch (args.FirstOrDefault())
            {
                case "rpc":
                    return RpcExample.Run(rest);
                case "http":
                    return HttpExample.Run(rest);
                case "update":
                    return UpdateExample.Run(rest);
                // Also reached with no arguments, because FirstOrDefault then gives null. Exit
                // code 2 marks a usage error.
                default:
                    Console.WriteLine("usage: Example rpc [name] | http <url> | http shorten <url> <minutes> | update [rootUrl rootDir] [start]");
                    return 2;
            }
        }
    }
}
