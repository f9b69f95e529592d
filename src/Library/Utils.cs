/*
 * Writes a time-stamped message to the console when Constants.LOGFILE is empty, otherwise to the
 * named file.
 */
using System;
using System.IO;
using DrawLogo.Library;

namespace DrawLogo.Library
{
    public class Utils
    {
        public static void WriteToLogFile(string logMsg, bool doLog = true, string filename = "")
        {
            // Passing doLog as false drops the message entirely.
            if (doLog)
            {
                string message = string.Format("{0}:{1}", DateTime.Now, logMsg);

                if (String.IsNullOrEmpty(Constants.LOGFILE))
                {
                    Console.WriteLine(message);
                    return;
                }

                try
                {
                    StreamWriter writer;

                    // Creates the file if missing, else appends; each entry is followed by a blank
                    // line, and any I/O failure only prints a notice to the console.
                    if (!File.Exists(filename))
                        writer = new StreamWriter(filename);
                    else
                        writer = File.AppendText(filename);

                    writer.WriteLine(message);
                    writer.WriteLine();
                    writer.Close();
                }
                catch
                {
                    Console.WriteLine("Erreur d'écriture de logfile.");
                }
            }
        }
    }
}
