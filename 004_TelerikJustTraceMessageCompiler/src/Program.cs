/*
 * Entry point: with exactly two arguments, compiles the manifest named first into the file named
 * second; any other count does nothing.
 */
using System;

namespace Telerik.JustTrace.MessageCompiler
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args != null && args.Length == 2)
                {
                    MsgCompiler compiler = new MsgCompiler();
                    string input = args[0];
                    string output = args[1];
                    compiler.Compile(input, output);
                }
            }
            catch (Exception ex)
            {
                // A failure is printed, and Main still returns normally.
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
