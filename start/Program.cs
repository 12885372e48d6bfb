// The start: does what the engine and the scenes would do, then runs frames and reads the host's typed input.
using System;

namespace ElveNo.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return Run(Console.In, Console.Out);
        }

        public static int Run(System.IO.TextReader input, System.IO.TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                {
                    break;
                }
            }
            return 0;
        }
    }
}
