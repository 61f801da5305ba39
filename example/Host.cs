using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the host's part for the scene RottarGame: builds it, runs the frames and takes the commands of standard input.
/// </summary>
public static class Host
{
    const float frameTime = 1f / 60;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? Enum.Parse<RuntimePlatform>(args[0]) : RuntimePlatform.WindowsEditor);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line);
            if (words[0] == "click" && words.Length == 2) Click(words[1]);
            else if (words[0] == "wait" && words.Length == 2) Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
            else if (words[0] == "call" && words.Length == 3) Call(words[1], words[2]);
            else if (words[0] == "show" && words.Length == 2) Console.WriteLine(Show(words[1]));
            else Console.WriteLine("commands: click NAME, wait SECONDS, call NAME METHOD, show NAME");
        }
    }

    /// <summary>Loads the scene RottarGame on the platform and runs frames until its scripts have started.</summary>
    public static void Start(RuntimePlatform platform)
    {
        Application.platform = platform;
        SceneManager.sceneBuilder = RottarGameScene.Build;
        SceneManager.LoadScene("RottarGame");
        Wait(2 * frameTime);
    }

    public static void Wait(float seconds)
    {
        for (var i = 0; i < Math.Round(seconds / frameTime); i++) PlayerLoop.Frame(frameTime);
    }

    /// <summary>The object of that name, an active one first.</summary>
    public static GameObject Find(string name) =>
        PlayerLoop.objects.Where(o => o.name == name).OrderBy(o => !o.activeInHierarchy).FirstOrDefault();

    /// <summary>A pointer click, taken where the event system would take it.</summary>
    public static bool Click(string name)
    {
        var target = Find(name);
        var taken = target != null && target.activeInHierarchy && target.GetComponent<Image>()?.raycastTarget == true
            && Ancestors(target).All(o => o.GetComponent<CanvasGroup>()?.blocksRaycasts != false);
        Console.WriteLine(taken ? "click " + name : "click " + name + ": not taken");
        if (taken) target.GetComponent<Button>()?.onClick.Invoke();
        return taken;
    }

    static IEnumerable<GameObject> Ancestors(GameObject o)
    {
        for (var t = o.transform; t != null; t = t.parent) yield return t.gameObject;
    }

    /// <summary>Calls the method on the component of the object that has it, as the inspector's buttons do.</summary>
    public static void Call(string name, string method)
    {
        var found = Find(name)?.GetComponents<Component>().Select(c => (c, m: c.GetType().GetMethod(method,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes))).FirstOrDefault(p => p.m != null);
        if (found?.m == null) Console.WriteLine("no method " + method + " on " + name);
        else found.Value.m.Invoke(found.Value.c, null);
    }

    /// <summary>What an inspector shows of the object.</summary>
    public static string Show(string name)
    {
        var o = Find(name);
        if (o == null) return "no object " + name;
        var lines = new List<string> { $"{o.name}: active {o.activeInHierarchy}, layer {o.layer}, position {o.transform.position}, scale {o.transform.localScale}" };
        foreach (var c in o.GetComponents<Component>().Where(c => !(c is Transform)))
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                lines.Add($"  {c.GetType().Name}.{f.Name} = {Format(f.GetValue(c))}");
        lines.Add("  Time.timeScale = " + Time.timeScale);
        return string.Join(Environment.NewLine, lines);
    }

    static string Format(object value) => value switch
    {
        UnityEngine.Object o => o == null ? "null" : o.name,
        null => "null",
        string s => s,
        IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]",
        _ => value.ToString(),
    };
}
