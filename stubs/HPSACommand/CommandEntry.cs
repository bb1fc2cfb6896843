// Stand-in for the installed product's command runner (the HPSACommand library), which can't be
// had here: it names the arguments it was given and succeeds.
using System;

namespace HPSACommand
{
    public static class CommandEntry
    {
        public static int Run(string[] args)
        {
            Console.WriteLine("HPSACommand stand-in ran with arguments: " + string.Join(" ", args));
            return 0;
        }
    }
}
