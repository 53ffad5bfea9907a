using System.Collections.Generic;
using System.Windows;
using NetumModule;

namespace ScanToolkit
{
    public partial class AnalyzerManager : CLIManager
    {
        /// <summary>
        /// Default: use the command line arguments without pre-defined processing. -> <see cref="CLIManager.UseCommandLineArgs(CommandLineArgs)"/>
        /// </summary>
        public void UseCommandLineArgs()
        {
#if Win64
            this.cliCommands.Add(new CLICommand("--produce-win64-portable",
                                "生成 Win x64 便携版",
                                "AnalyzerManager 中的描述文字",
                                (a) => { return true; }));
#endif

#if Win32
            this.cliCommands.Add(new CLICommand("--produce-win32-portable",
                                "生成 Win x86 便携版",
                                "AnalyzerManager 中的描述文字",
                                (a) => { return true; }));
#endif

#if WinArm64
            this.cliCommands.Add(new CLICommand("--produce-winarm64-portable",
                                "生成 WinArm x64 便携版",
                                "AnalyzerManager 中的描述文字",
                                (a) => { return true; }));
#endif

            this.cliCommands.Add(new CLICommand("--produce-win64-installer",
                                "生成 Win x64 安装包",
                                "AnalyzerManager 中的描述文字",
                                (a) => { return true; }));

            this.cliCommands.Add(new CLICommand("--produce-win32-installer",
                                "生成 Win x86 安装包",
                                "AnalyzerManager 中的描述文字",
                                (a) => { return true; }));

            this.cliCommands.Add(new CLICommand("--produce-winarm64-installer",
                                "生成 WinArm x64 安装包",
                                "AnalyzerManager 中的描述文字",
                                (a) => { return true; }));
        }

        /// <summary>
        /// Use the command lines arguments with a predefined processing setup.
        /// </summary>
        /// <param name="commands"></param>
        public void UseCommandLineArgs(List<CLICommand> commands)
        {
            this.cliCommands = commands;
        }

        private bool OnFirstCommand(CLICommand command)
        {
            return true;
        }

        private bool OnSecondCommand(CLICommand command)
        {
            return true;
        }

        private bool OnThirdCommand(CLICommand command)
        {
            return true;
        }

        private bool OnFourthCommand(CLICommand command)
        {
            return true;
        }
    }
}
