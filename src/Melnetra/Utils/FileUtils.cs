using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace Melnetra.Utils
{
    /// <summary>
    /// General utility methods for working with files
    /// </summary>
    public static class FileUtils
	{
        /// <summary>
        /// Will try to read the file located at the specified path. If an exception 
        /// generated when reading then bytes is set to null.
        /// </summary>
        /// <param name="path">The file path</param>
        /// <param name="bytes">The variable to hold the read bytes</param>    
        /// <returns>True if the file existed and was read successfully</returns>
		public static bool TryReadFile(string path, out byte[] bytes)
		{
			try {

				if(!File.Exists(path)) {
					bytes = null;
					return false;
				}

				// File.Open asks for read access only and allows sharing, so a read-only
				// file, or one held open elsewhere, can still be read.
				using (Stream reader = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					bytes = new byte[reader.Length];
					reader.Read(bytes, 0, (int)reader.Length);
				}
				
				return true;
				
			} catch {
				bytes = null;
				return false;
			}
		}


        /// <summary>
        /// Run an external/console application. Go to http://stackoverflow.com/questions/285760/how-to-spawn-a-process-and-capture-its-stdout-in-net
        /// for more nitty gritty info.
        /// </summary>
        /// <param name="filename">Name of the executable</param>
        /// <param name="arguments">Arguments if any, can be null.</param>
        /// <returns>StdOut from the console application, throws if the process fails or exits with a non-zero code</returns>
        public static string RunExternalExe(string filename, string arguments = null)
        {
            var process = new System.Diagnostics.Process();

            process.StartInfo.FileName = filename;
            if (!string.IsNullOrEmpty(arguments))
            {
                process.StartInfo.Arguments = arguments;
            }

            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Shell execution must be off for the streams below to be redirected.
            process.StartInfo.UseShellExecute = false;

            // Set UseShellExecute to false for redirection.
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;

            string stdOutput = null;
            string stdErr = null;
            StringBuilder output;
            try
            {
                // Start the process.
                process.Start();

                // Do not wait for the child process to exit before
                // reading to the end of its redirected stream.
                // Read the output stream first and then wait.
                var stdErrTask = process.StandardError.ReadToEndAsync();
                stdOutput = process.StandardOutput.ReadToEnd();
                stdErr = stdErrTask.Result;
                process.WaitForExit();
            }
            catch (Exception e) { 
                // Failures to start or read are rethrown with the command line in the message and
                // the original exception as inner exception.
                throw new Exception("OS error while executing " + filename + " " + arguments + ": "+ e.Message, e);
            }

            // A zero exit returns stdout only. Anything written to stderr is then discarded.
            if (process.ExitCode == 0)
            {
                // We'll interpret output as just info, not an error
                return stdOutput;
            }
            else {
                // On a non-zero exit, the exception message carries stderr first, then stdout
                // under its own heading.
                output = new StringBuilder();
                if (!string.IsNullOrEmpty(stdErr))
                {
                    output.AppendLine(stdErr);
                }
                if (stdOutput.Length != 0)
                {
                    output.AppendLine("Std output:");
                    output.AppendLine(stdOutput.ToString());
                }

                throw new Exception(filename + " " + arguments + " finished with exit code = " + process.ExitCode + ": " + output);
            }
        }


        /// <summary>
        /// Copy a directory from one location to another.
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="targetDirectory"></param>
        /// <param name="searchPattern">Search patterns like "*.xml", "*.**", "foo.txt"</param>
        public static void CopyDirectory(string sourceDirectory, string targetDirectory, string searchPattern = "*.*")
        {
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyDirectory(diSource, diTarget, searchPattern);
        }

        /// <summary>
        /// Copy a directory from one location to another.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="searchPattern">Search patterns like "*.xml", "*.**", "foo.txt"</param>
        public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target, string searchPattern = "*.*")
        {
            // The target is created when missing. Existing files of the same name are overwritten.
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            // The pattern filters files at every level, but every subdirectory is still recreated
            // in the target even when none of its files match.
            FileInfo[] files = source.GetFiles(searchPattern);
            foreach (FileInfo fi in files)
            {
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            DirectoryInfo[] subdirs = source.GetDirectories();

            foreach (DirectoryInfo diSourceSubDir in subdirs)
            {
                // CreateSubdirectory also succeeds when the folder already exists, so copying onto
                // an earlier copy merges into it.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyDirectory(diSourceSubDir, nextTargetSubDir, searchPattern);
            }
        }
	}
}
