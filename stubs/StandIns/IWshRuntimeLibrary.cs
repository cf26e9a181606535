// Stand-in for the COM library IWshRuntimeLibrary (Windows Script Host), which Mono cannot load.
// WshShell.Run runs its command line through /bin/sh.
using System.Diagnostics;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public int Run(string Command)
        {
            object windowStyle = null;
            object waitOnReturn = null;
            return Run(Command, ref windowStyle, ref waitOnReturn);
        }

        /// <summary>
        /// Waits for the command and answers its exit code only when WaitOnReturn is true;
        /// otherwise answers 0 once it has started.
        /// </summary>
        public int Run(string Command, ref object WindowStyle, ref object WaitOnReturn)
        {
            var startInfo = new ProcessStartInfo("/bin/sh", "-c '" + Command.Replace("'", "'\\''") + "'") { UseShellExecute = false };
            using (Process process = Process.Start(startInfo))
            {
                if (!(WaitOnReturn is bool wait && wait)) return 0;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
