/*
 * Reads a web test path, an output path and an optional invocation path from the command line,
 * asking through file dialogs for either of the first two if it is missing, then passes them to
 * IpfsWebTestAutoFixer.fix. A missing input file or an empty output path ends the process with
 * exit code 1 before the fixer is created.
 */
using System;
using System.IO;
using System.Diagnostics;
using InfoPathExtractionRules;
using System.Windows.Forms;

namespace IpfsWebtestAutoFixer
{
    class Program
    {
        /// <summary>
        /// The WinForms file dialogs require a single-threaded apartment, so Main must carry this
        /// attribute.
        /// </summary>
        [STAThread] 
        static void Main(string[] args)
        {
           
            // Sends Trace output to standard error, alongside the error messages below.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Error));
            
            string filepath = null;
            string fixedFilepath = null;
            string invocationPath = null;
            if(args.Length > 0)
            {
                filepath = args[0];
            }
            if(args.Length > 1)
            {
                fixedFilepath = args[1];
            }
            if(args.Length > 2)
            {
                invocationPath = args[2];
            }
            if(filepath == null)
            {
                filepath = ShowOpenFileDialog();
            }
            // A cancelled open dialog returns an empty name, and File.Exists reports false for it,
            // so cancelling ends the run here.
            if(!File.Exists(filepath))
            {
                Console.Error.WriteLine("Web test to fix " + filepath + " does not exist.");
                Environment.Exit(1);
            }
            if(fixedFilepath == null)
            {
                fixedFilepath = ShowSaveFileDialog();
            }
            if(String.IsNullOrEmpty(fixedFilepath))
            {
                Console.Error.WriteLine("Path for auto fixed web test is null or empty.");
                Environment.Exit(1);
            }
           
            var fixer = new IpfsWebTestAutoFixer();
            // The fixer's InvocationPath is only overridden when a third argument is given.
            if(invocationPath != null)
            {
                fixer.InvocationPath = invocationPath;
            }
            fixer.fix(filepath, fixedFilepath);
           
        }

        private static string ShowOpenFileDialog()
        {
            var openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "Web Test File|*.webtest";
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.Multiselect = false;
            openFileDialog1.ShowDialog();
            return openFileDialog1.FileName;
        }

        private static string ShowSaveFileDialog()
        {
            var saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.OverwritePrompt = true;
            saveFileDialog1.Filter = "Web Test File|*.webtest";
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.ShowDialog();
            // This is empty if the user cancels, and the IsNullOrEmpty check in Main then exits.
            return saveFileDialog1.FileName;
        }
    }
}
