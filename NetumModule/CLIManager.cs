using System;
using System.Collections.Generic;
using System.Linq;

namespace NetumModule
{
    /// <summary>
    /// 一条已知的命令行命令；命令出现时 ParseCommands 执行其动作。
    /// </summary>
    public class CLICommand
    {
        public CLICommand(string command, string title, string description, Func<CLICommand, bool> action)
        {
            Command = command;
            Title = title;
            Description = description;
            Action = action;
        }

        internal string Command { get; }

        internal string Title { get; }

        internal string Description { get; }

        internal Func<CLICommand, bool> Action { get; }
    }

    /// <summary>
    /// 命令行解析：以 -、-- 或 / 开头的参数是命令，名称不分大小写（-x、--x、/x 都是 x）。
    /// </summary>
    public class CLIManager
    {
        private readonly string[] args;
        private readonly HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected List<CLICommand> cliCommands = new List<CLICommand>();

        public CLIManager(string[] args)
        {
            this.args = args ?? new string[0];
        }

        /// <summary>
        /// 收集命令名，并执行 cliCommands 中出现在命令行里的命令。
        /// </summary>
        public void ParseCommands()
        {
            names.Clear();
            foreach (string arg in args)
            {
                string name = Name(arg);
                if (name.Length > 0) names.Add(name);
            }
            foreach (CLICommand command in cliCommands ?? new List<CLICommand>())
            {
                if (command.Action == null || !names.Contains(Name(command.Command))) continue;
                bool result = command.Action(command);
                DebugHelper.WriteLine("Command {0} ({1}): {2}", command.Command, command.Title, result);
            }
        }

        /// <summary>
        /// 给出的名称（或别名）之一出现在命令行中时为 true。
        /// </summary>
        public bool IsCommandExist(params string[] names)
        {
            return names != null && names.Any(n => n != null && this.names.Contains(n.TrimStart('-', '/')));
        }

        // "-x"、"--x"、"/x" 都得到 "x"；其他参数不是命令
        private static string Name(string arg)
        {
            arg = arg?.Trim() ?? "";
            return arg.StartsWith("-") || arg.StartsWith("/") ? arg.TrimStart('-', '/') : "";
        }
    }
}
