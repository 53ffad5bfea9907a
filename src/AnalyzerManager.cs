using GalaSoft.MvvmLight.Ioc;
using NetumModule;
using ScanToolkit.Pages;
using System.Collections.Generic;

namespace ScanToolkit
{
    /// <summary>
    /// Manager class like CommandLine interface to actualize the display of analyzed data.
    /// </summary>
    public class AnalyzerManager : CLIManager
    {
        /// <summary>
        /// Default: use the command line arguments without pre-defined processing. -> <see cref="CLIManager.UseCommandLineArgs(CommandLineArgs)"/>
        /// </summary>
        public void UseCommandLineArgs()
        {

        }
        /// <summary>
        /// Use the command lines arguments with a predefined processing setup.
        /// </summary>
        /// <param name="commands"></param>
        public void UseCommandLineArgs(List<CLICommand> commands)
        {

        }
    }
}
