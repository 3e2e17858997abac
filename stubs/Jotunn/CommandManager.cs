// Stand-in for the Jotunn library's console command registry (Jotunn.Managers.CommandManager).
using Jotunn.Entities;

namespace Jotunn.Managers;

public class CommandManager
{
    private static CommandManager instance;

    public static CommandManager Instance => instance ??= new CommandManager();

    // Into the game's command table; the game passes the words after the command name.
    public void AddConsoleCommand(ConsoleCommand cmd)
    {
        if (cmd == null || string.IsNullOrEmpty(cmd.Name)) { Main.Log.LogWarning("AddConsoleCommand: no command or no name"); return; }
        var name = cmd.Name.ToLowerInvariant();
        if (Terminal.commands.ContainsKey(name)) { Main.Log.LogWarning($"Console command {cmd.Name} already exists"); return; }
        Terminal.commands[name] = new Terminal.ConsoleCommand(cmd.Name, cmd.Help, (args, context) => cmd.Run(args, context));
    }
}
