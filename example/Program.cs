using System;

namespace Example
{
    /// <summary>
    /// The start: does the engine's part for one of the two programs.
    /// mono example/bin/Example.exe guardian [-ResetFroward] &lt; script
    /// mono example/bin/Example.exe eyetracking &lt; script
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || (args[0] != "guardian" && args[0] != "eyetracking"))
            {
                Console.Error.WriteLine("usage: Example.exe guardian [-ResetFroward] | eyetracking  < script");
                return 2;
            }
            var runner = new Runner(args[0]);
            runner.Run(Console.In);
            Console.WriteLine(runner.Quit ? "[start] the program quit" : "[start] the script ended");
            Console.WriteLine(runner.State());
            runner.End();
            return 0;
        }
    }
}
