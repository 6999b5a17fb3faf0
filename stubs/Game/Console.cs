// Stand-in for the game's assembly (Console): plain, no window; lines are kept and echoed to standard output.
using System.Collections.Generic;

public class Console
{
    private static Console s_instance;
    private readonly Dictionary<string, System.Action<string[]>> m_commands = new Dictionary<string, System.Action<string[]>>();
    public List<string> m_lines = new List<string>();

    public static Console instance => s_instance ??= new Console();

    public void Print(string text)
    {
        m_lines.Add(text);
        System.Console.Out.WriteLine(text);
    }

    // Jotunn-facing; help and the cheat flag are not shown by this stand-in.
    public void AddCommand(string name, string help, bool isCheat, System.Action<string[]> run) => m_commands[name] = run;

    // Host-facing: "name arg1 arg2"; returns whether a command ran.
    public bool TryRunCommand(string line)
    {
        string[] words = (line ?? "").Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        if (!m_commands.TryGetValue(words[0], out System.Action<string[]> run))
        {
            Print("Unknown command " + words[0]);
            return false;
        }
        run(words[1..]);
        return true;
    }
}
