// Stand-in for the game's assembly (ZInput): plain, keys and buttons are pressed by the host, one frame at a time.
using System.Collections.Generic;
using UnityEngine;

public static class ZInput
{
    private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
    private static readonly HashSet<string> s_buttons = new HashSet<string>();

    public static bool GetKeyDown(KeyCode key, bool logUsage = true) => s_keys.Contains(key);

    public static bool GetButtonDown(string name) => s_buttons.Contains(name);

    // Host-facing: pressed until EndFrame.
    public static void PressKey(KeyCode key) => s_keys.Add(key);

    public static void PressButton(string name) => s_buttons.Add(name);

    public static void EndFrame()
    {
        s_keys.Clear();
        s_buttons.Clear();
    }
}
