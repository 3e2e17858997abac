// Stand-in for the game's console: registered commands, devcommands and god, printed lines.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public static bool m_cheat;

    public static readonly Dictionary<string, ConsoleCommand> commands = new();

    /// <summary>Every line printed to this console.</summary>
    public readonly List<string> m_chatBuffer = new();

    static Terminal()
    {
        new ConsoleCommand("devcommands", "toggles cheats", (args, terminal) =>
        {
            m_cheat = !m_cheat;
            terminal.AddString("Devcommands: " + m_cheat);
        });
        new ConsoleCommand("god", "no damage taken", (args, terminal) =>
        {
            var player = Player.m_localPlayer;
            if (!m_cheat || !player) return;
            player.SetGodMode(!player.InGodMode());
            terminal.AddString("God mode: " + player.InGodMode());
        });

    }

    public class ConsoleCommand
    {
        public readonly string Command;
        public readonly string Description;
        private readonly Action<string[], Terminal> m_action;

        /// <summary>Makes the command and registers it under its lowercase name.</summary>
        public ConsoleCommand(string command, string description, Action<string[], Terminal> action)
        {
            Command = command;
            Description = description;
            m_action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        public void RunAction(string[] args, Terminal terminal) => m_action?.Invoke(args, terminal);
    }

    /// <summary>Runs a typed line: the first word names the command, the rest are its arguments.</summary>
    public void TryRunCommand(string text)
    {
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (!commands.TryGetValue(words[0].ToLowerInvariant(), out var command))
        {
            AddString("Unknown command: " + words[0]);
            return;
        }
        var args = new string[words.Length - 1];
        Array.Copy(words, 1, args, 0, args.Length);
        command.RunAction(args, this);
    }

    public void AddString(string text)
    {
        Console.Out.WriteLine(text);
        m_chatBuffer.Add(text);
    }
}
