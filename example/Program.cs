// Host example entry point: registers the scenes, loads Init and runs the loop on standard input's lines.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            Console.WriteLine("Example host: type lines (" + Host.Help + ")");
            Scenes.Register();
            return Host.Run(Console.In);
        }
    }
}
