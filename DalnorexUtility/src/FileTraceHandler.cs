/*
 * Writes trace output to a text file that is opened lazily on the first trace. The first Trace
 * call goes through OpenOutputFile, which builds a FileTraceWriter. That writer picks a base path,
 * either the given OutputFileName or a temp-folder name taken from the entry assembly, and tries
 * numbered variants of it. Once a file is open, its description line is traced through
 * MelravikDebug, which reenters this handler's Trace, and every later message is written with a
 * timestamp prefix. Setting OutputFileName drops the writer and clears the attempt flag, so the
 * next trace opens a new file.
 */
using System;
using System.IO;
using System.Reflection;

namespace Dalnorex.Utility
{
    public class FileTraceHandler : MelravikDebug.ITraceHandler
    {
        public bool IsEnabled()
        {
            return _enabled;
        }

        /// <summary>
        /// Disabling also drops the writer reference, under the same lock the OutputFileName setter
        /// uses.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            lock (_lockObject)
            {
                _enabled = enabled;
                if (!_enabled)
                    _outputFile = null;
            }
        }

        public string OutputFileName
        {
            get
            {
                return _outputFileName;
            }
            set
            {
                lock (_lockObject)
                {
                    _outputFileName = value;
                    // The next trace opens the file under the new name.
                    _outputFile = null;
                    FileOpenAttempted = false;
                }
            }
        }

        private bool FileOpenAttempted { get; set; }

        private bool IsFileOpened { get { return (_outputFile != null); } }

        private class FileTraceWriter
        {
            private string _filePath; // file path

            private StreamWriter _streamWriter;

            private string _assemblyName; // name of assembly being traced.

            public string FilePath { get { return _filePath; } }

            /// <summary>
            /// Example: outputName "log.txt" is cut to "log", and the loop tries "log0.txt",
            /// "log1.txt" and so on up to "log9.txt", keeping the first name the StreamWriter
            /// constructor accepts. With outputName null, the base name from MakeDefaultName is
            /// used. On success _filePath holds the full path of the opened file.
            /// </summary>
            public bool OpenFile(string outputName)
            {
                // Called even when outputName is given, because it also sets _assemblyName, which
                // GetFileDescription reports.
                MakeDefaultName();
                if (outputName != null)
                {
                    // strip .txt - we add it below.
                    if (outputName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                        _filePath = outputName.Remove(outputName.Length - ".txt".Length, ".txt".Length);
                    else
                        _filePath = outputName;
                }

                // Attempt to open a file name until we find one that doesn't exist.
                int nAttempts = 0;
                while (nAttempts < 10)
                {
                    var fileName = _filePath + nAttempts + ".txt";
                    try
                    {
                        // AutoFlush pushes each line to the file as soon as it is written, instead
                        // of waiting for the buffer to fill.
                        _streamWriter = new StreamWriter(fileName) {AutoFlush = true, NewLine="\r\n"};
                        _filePath = Path.GetFullPath(fileName);
                    }
                    catch (Exception)
                    {
                        nAttempts++;
                        continue;
                    }
                    break;
                }
                // The failure is reported through MelravikDebug.Error, which traces back into this
                // handler. FileOpenAttempted is already true, so this cannot recurse into another
                // open.
                if (nAttempts >= 10)
                {
                    MelravikDebug.Error("Opening trace file failed after too many retries.");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Takes the folder from the tmp variable, then temp, then Path.GetTempPath, and the
            /// base name from the entry assembly's file name. For example, an entry assembly at
            /// C:\App\Game.exe gives &lt;folder&gt;\Game_traceout. If the entry assembly is
            /// unavailable, UnknownMelravikApplication is used in its place. If combining the path
            /// throws, _filePath stays that bare name.
            /// </summary>
            private void MakeDefaultName()
            {
                _filePath = "UnknownMelravikApplication";
                string tmpDir = Environment.GetEnvironmentVariable("tmp");
                if (tmpDir == null)
                    tmpDir = Environment.GetEnvironmentVariable("temp");

                if (tmpDir == null)
                    tmpDir = Path.GetTempPath();

                try
                {
                    // Strip off any extension (.exe, .config, etc) and append "_traceout.txt".
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly != null)
                    {
                        // GetEntryAssembly returns null when running in VS.
                        this._assemblyName = entryAssembly.Location;
                    }
                    else
                    {
                        _assemblyName = _filePath;
                    }
                }
                catch (Exception)
                {
                    _assemblyName = _filePath;
                }

                try
                {
                    var nameOut = Path.GetFileNameWithoutExtension(_assemblyName) + "_traceout";
                    _filePath = Path.Combine(tmpDir, nameOut);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// The build time shown is the assembly file's last write time, and the last field is
            /// the current local time with its offset.
            /// </summary>
            public string GetFileDescription()
            {
                string description;
                if (_assemblyName != null)
                {
                    description = String.Format("Opened trace file at \"{0}\".\n\tTarget assembly: \"{1}\"\n\tAssembly build time: {2}\n\t{3}", _filePath, _assemblyName, File.GetLastWriteTime(_assemblyName), DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff (K)"));
                }
                else
                {
                    description = String.Format("Opened trace file at \"{0}\".\n\t{1}", _filePath, DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff (K)"));
                }
                return description;
            }

            /// <summary>
            /// Does nothing until a stream writer has been opened.
            /// </summary>
            public void WriteLine(string line)
            {
                if (_streamWriter != null)
                {
                    _streamWriter.WriteLine(line);
                }
            }
        }

        private object _lockObject = new object();

        private bool _enabled = true;

        private string _outputFileName;

        private FileTraceWriter _outputFile;

        private void OpenOutputFile()
        {
            // Set before opening and kept even after a failure, so a failed open is not retried on
            // every trace; only the OutputFileName setter clears it.
            FileOpenAttempted = true;
            // _outputFile is assigned before OpenFile runs. An error traced from inside OpenFile
            // therefore reaches Trace with IsFileOpened true and lands in
            // FileTraceWriter.WriteLine, which drops it because no stream writer exists yet.
            _outputFile = new FileTraceWriter();
            if (!_outputFile.OpenFile(OutputFileName))
            {
                _outputFile = null;
                return;
            }

            //Don't place any more MelravikDebug::Trace below this or it will loop!

            MelravikDebug.Trace(_outputFile.GetFileDescription(), false);
        }

        /// <summary>
        /// Called by MelravikDebug for each message routed to this handler; isError does not change
        /// what is written.
        /// </summary>
        public void Trace(string message, bool isError)
        {
            if (!FileOpenAttempted)
            {
                OpenOutputFile();
            }

            if (IsFileOpened)
            {
                // timestamp the log so we can track that both the PC client and device were booted at the same time.
                string timestamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff ");
                // The prefix is the local time to a ten-thousandth of a second, followed by a
                // space.
                _outputFile.WriteLine(timestamp + message);
            }
        }
    }
}
