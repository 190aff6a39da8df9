using System;

namespace RunScript
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Error.WriteLine("usage: RunScript FILE.ftps");
            return 1;
        }
    }
}
