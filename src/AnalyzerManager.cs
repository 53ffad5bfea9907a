using GalaSoft.MvvmLight.Ioc;
using NetumModule;
using System.Collections.Generic;

namespace ScanToolkit
{
    /// <summary>
    /// Manager class like CommandLine interface to actualize the display of analyzed data.
    /// </summary>
    public partial class AnalyzerManager : CLIManager
    {
        public AnalyzerManager(string[] args) : base(args)
        {
        }
    }
}
