using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: loads the scene, runs frames and feeds the mouse from commands typed one a line.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Host.SetPrefsFile("playerprefs.txt");
        if (args.Length > 0 && args[0] == "bomb") SceneBuilder.LoadBomb();
        else SceneBuilder.LoadGame();
        Host.RunFrame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            string reply = Run(line);
            string state = GameManager.InstanceExists ? GameManager.Instance.State.ToString() : "-";
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}  [t={1:F2} {2}]{3}", line, Time.time, state, reply == null ? "" : " " + reply));
        }
        Console.Error.WriteLine($"errors logged: {Host.ErrorCount}");
    }

    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Runs one command; returns a note to print after it, if any.</summary>
    public static string Run(string line)
    {
        var parts = line.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        var xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "wait": Host.Run(arg.Length == 0 ? 1f : Num(arg)); return null;
            case "press": Host.MouseDown(Num(xy[0]), Num(xy[1])); return null;
            case "drag": Host.MouseMove(Num(xy[0]), Num(xy[1])); return null;
            case "release": Host.MouseUp(); return null;
            case "tap": Host.MouseDown(Num(xy[0]), Num(xy[1])); Host.MouseUp(); return null;
            case "type":
                var field = Host.All<TMP_InputField>().FirstOrDefault(f => f.isActiveAndEnabled);
                if (field == null) return "(no visible input field)";
                field.text = arg;
                field.onEndEdit.Invoke(arg);
                return null;
            case "click":
                var button = Host.All<Button>().FirstOrDefault(b => b.isActiveAndEnabled && b.name == arg);
                if (button == null) return "(no visible button " + arg + ")";
                button.onClick.Invoke();
                return null;
            case "pause": Host.SendMessageToAll("OnApplicationPause", true); return null;
            case "resume": Host.SendMessageToAll("OnApplicationFocus", true); return null;
            case "show": return "\n" + Show();
            default: return "(unknown command)";
        }
    }

    /// <summary>What a player would see: texts, buttons, fighters, items and bombs.</summary>
    public static string Show()
    {
        var lines = new System.Collections.Generic.List<string>();
        foreach (var t in Host.All<TextMeshProUGUI>().Where(t => t.isActiveAndEnabled && t.text.Length > 0)) lines.Add($"  {t.name}: {t.text.Replace("\n", " | ")}");
        foreach (var f in Host.All<TMP_InputField>().Where(f => f.isActiveAndEnabled)) lines.Add($"  {f.name}: [{f.text}]");
        lines.Add("  buttons: " + string.Join(", ", Host.All<Button>().Where(b => b.isActiveAndEnabled).Select(b => b.name)));
        foreach (var p in Host.All<PlayerController>())
        {
            string where = !p.gameObject.activeInHierarchy ? "hidden" : (p.IsStage ? "on stage" : "out");
            lines.Add($"  fighter {p.name} {p.Data.HudName} level {p.Level} at {p.transform.position} {where}");
        }
        var items = Host.All<Rigidbody>().Where(r => r.CompareTag("Item") && r.gameObject.activeInHierarchy);
        lines.Add("  items: " + string.Join(", ", items.Select(r => r.name + " " + r.transform.position)));
        var bombs = Host.All<BombHandler>().Where(b => b.gameObject.activeInHierarchy);
        lines.Add("  bombs: " + string.Join(", ", bombs.Select(b => b.name + " " + b.transform.GetChild(0).position + (b.transform.GetChild(0).gameObject.activeSelf ? "" : " exploded"))));
        return string.Join("\n", lines);
    }
}
