/*
 * Runs an external program with no window, optionally feeds it text on standard input, and returns
 * its standard output followed by its standard error as one string. Standard output is read
 * synchronously to its end, while standard error is gathered asynchronously by StdErrorHandler
 * into a static field that RunCommand resets before each start.
 */
using System.Diagnostics;
using System.IO;
using System.Text;


namespace Dalnorex.Utility
{
    public class Command
    {
        /// <summary>
        /// Static, so one buffer serves every call: RunCommand clears it before starting the
        /// process and appends it to the result.
        /// </summary>
        private static string stdErrorOutput;

        private static void StdErrorHandler(object sendingProcess,
             DataReceivedEventArgs outLine)
        {
            // The end-of-stream event carries null Data, so it is skipped along with blank lines;
            // kept lines are joined with no separator, so "a" then "b" gives "ab".
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                stdErrorOutput += outLine.Data;
            }
        }

        /// <summary>
        /// Run a command with the possibility of a parameter set
        /// </summary>
        /// <param name="command"></param>
        /// <param name="args"></param>
        /// <param name="input">Input text</param>
        /// <returns>Output text</returns>
        public static string RunCommand(string command, string args = "", string input = null)
        {
            ProcessStartInfo si = new ProcessStartInfo(command);
            si.CreateNoWindow = true;
            si.WindowStyle = ProcessWindowStyle.Hidden;
            si.Arguments = args;
            // Redirecting any standard stream requires UseShellExecute to be false.
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            si.RedirectStandardError = true;
            stdErrorOutput = "";
            if (input != null)
                si.RedirectStandardInput = true;

            Process p = Process.Start(si);
            p.ErrorDataReceived += new DataReceivedEventHandler(StdErrorHandler);
            // Standard error is drained in the background so the child cannot block on a full
            // error pipe while stdout is being read.
            p.BeginErrorReadLine();
            if (input != null)
            {
                var writer = new StreamWriter(p.StandardInput.BaseStream, Encoding.ASCII);
                writer.Write(input);
                // Closing the writer closes stdin, so the child sees end of input; text is encoded
                // as ASCII.
                writer.Close();
            }

            string output = p.StandardOutput.ReadToEnd();

            // The parameterless WaitForExit also waits for the asynchronous stderr reads to
            // finish, so stdErrorOutput is complete before the return.
            p.WaitForExit();
            p.Close();
            return output + stdErrorOutput;

        }
    }
}
