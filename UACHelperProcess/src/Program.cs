using System;
using Utilities;

namespace UACHelperProcess
{
    /// <summary>
    /// Runs one ToolWrapper.UACHelperCommand with administrator rights, handing it on to
    /// RegistryHelper.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The first argument is the command's name, the rest are its parameters. Exit code 0 when
        /// the command succeeded.
        /// </summary>
        private static int Main(string[] args)
        {
            bool result;
            if (args.Length == 6 && args[0] == "RegisterContextMenuEntry")
            {
                result = RegistryHelper.RegisterContextMenuEntry(args[1], args[2], args[3], args[4], args[5]);
            }
            else if (args.Length == 3 && args[0] == "UnregisterContextMenuEntry")
            {
                result = RegistryHelper.UnregisterContextMenuEntry(args[1], args[2]);
            }
            else
            {
                // RegisterLicense ends here too: nothing says where a licence is kept.
                Console.Error.WriteLine("Unknown command or wrong parameters: " + string.Join(" ", args));
                return 2;
            }
            return result ? 0 : 1;
        }
    }
}
