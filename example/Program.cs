// The start: plays Unity's part for the game's scripts. It builds MainMenu, logs in, runs frames in
// real time and reads typed commands between frames (see README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Assets.Scripts.Common;
using Assets.Scripts.Configuration;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

Scenes.Register();
ApplicationConfiguration.Load();
if (args.Length >= 2)
{
    (Scenes.Email, Scenes.Password) = (args[0], args[1]);
}
else if (CredentialsStorage.HasCredentials)
{
    CredentialsStorage.Load(out Scenes.Email, out Scenes.Password);
}
else
{
    Console.WriteLine("Usage: example EMAIL PASSWORD (no login is remembered yet)");
    return 1;
}
Mouse.current = new Mouse();
SceneManager.LoadScene(SceneNames.MainMenu);

var input = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) input.Add(line);
    input.CompleteAdding();
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
double last = 0, waitUntil = 0;
while (!Engine.QuitRequested)
{
    double now = clock.Elapsed.TotalSeconds;
    Engine.Step((float)(now - last));
    last = now;
    Mouse.current.leftButton.isPressed = false;
    Mouse.current.scroll.value = default;
    if (now >= waitUntil && input.TryTake(out var command))
    {
        waitUntil = now + Commands.Run(command);
    }
    else if (now >= waitUntil && input.IsCompleted)
    {
        Application.Quit();
    }
    int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
    Thread.Sleep(Math.Max(0, (int)((now + 1.0 / fps - clock.Elapsed.TotalSeconds) * 1000)));
}
Engine.Quit();
return 0;

/// <summary>
/// The typed commands; each returns how long to wait before the next one.
/// </summary>
static class Commands
{
    public static double Run(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return 0;
        string Arg(int i) => words.Length > i ? words[i] : "";
        float Number(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
        var root = UnityEngine.Object.FindFirstObjectByType<UIDocument>()?.rootVisualElement;
        var element = root?.Q<VisualElement>(Arg(1));
        switch (words[0])
        {
            case "click" when element is Button button && Displayed(button):
                button.Click();
                break;
            case "type" when element is TextField field && Displayed(field):
                field.value = Arg(2);
                break;
            case "pick" when element is DropdownField dropdown && Displayed(dropdown):
                dropdown.index = (int)Number(2);
                break;
            case "pick" when element is ListView list && Displayed(list):
                list.selectedIndex = (int)Number(2);
                break;
            case "slide" when element is Slider slider && Displayed(slider):
                slider.value = Number(2);
                break;
            case "call":
                Call(Arg(1), Arg(2));
                break;
            case "mouse":
                Mouse.current.position.value = new Vector2(Number(1), float.Parse(Arg(2), CultureInfo.InvariantCulture));
                Mouse.current.leftButton.isPressed = true;
                break;
            case "scroll":
                Mouse.current.scroll.value = new Vector2(0, Number(1));
                break;
            case "wait":
                return Number(1);
            case "show":
                Show();
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine($"Cannot do '{line}' here");
                break;
        }
        return 0;
    }

    // A public method of a component on the object, as a UI event wired in the editor calls it.
    private static void Call(string objectName, string methodAndArg)
    {
        var parts = methodAndArg.Split(' ', 2);
        var components = GameObject.Find(objectName)?.GetComponents<MonoBehaviour>();
        foreach (var component in components ?? Enumerable.Empty<MonoBehaviour>())
        {
            var method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == parts[0] && m.GetParameters().Length == parts.Length - 1);
            if (method == null) continue;
            var parameters = method.GetParameters().Select(p => Convert.ChangeType(parts[1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            method.Invoke(component, parameters);
            return;
        }
        Console.WriteLine($"No {objectName}.{methodAndArg} here");
    }

    private static bool Displayed(VisualElement e) => e.style.display != DisplayStyle.None && (e.parent == null || Displayed(e.parent));

    private static void Show()
    {
        Console.WriteLine($"--- {SceneManager.GetActiveScene().name}");
        var root = UnityEngine.Object.FindFirstObjectByType<UIDocument>()?.rootVisualElement;
        if (root != null) ShowElement(root);
        var music = UnityEngine.Object.FindFirstObjectByType<AudioSource>();
        if (music) Console.WriteLine($"music: {music.clip?.name ?? "none"} volume {music.volume:0.00} {(music.isPlaying ? "playing" : "stopped")}");
        Console.WriteLine($"frame cap: {Application.targetFrameRate} vSync {QualitySettings.vSyncCount}");
        Console.WriteLine($"display: {Windowing.GetCurrentMode()} {Screen.width}x{Screen.height}");
        foreach (var go in Engine.Objects.Where(g => g.transform.parent == null).Where(g => g.GetComponent<Camera>() || g.GetComponentInChildren<NameTag>()))
        {
            var camera = go.GetComponent<Camera>();
            var label = go.GetComponentInChildren<NameTag>()?.label;
            Console.WriteLine($"{go.name} at {go.transform.position}" + (camera ? $" field of view {camera.fieldOfView:0.#}" : $" tag '{label?.text}'"));
        }
    }

    private static void ShowElement(VisualElement e)
    {
        if (e.style.display == DisplayStyle.None) return;
        var disabled = e.enabledInHierarchy ? "" : " (disabled)";
        switch (e)
        {
            case TextElement t when e.name != null:
                Console.WriteLine($"{e.name}: {t.text}{disabled}");
                break;
            case DropdownField d:
                Console.WriteLine($"{e.name}: {d.value} [{string.Join(" | ", d.choices)}]{disabled}");
                break;
            case BaseField<string> f:
                Console.WriteLine($"{e.name}: '{f.value}'{disabled}");
                break;
            case Slider s:
                Console.WriteLine($"{e.name}: {s.value:0.00}{disabled}");
                break;
            case ListView list:
                Console.WriteLine($"{e.name}: {list.Children().Count()} rows, selected {list.selectedIndex}");
                foreach (var row in list.Children()) Console.WriteLine("  " + string.Join(" | ", row.Children().OfType<Label>().Select(l => l.text)));
                return;
        }
        foreach (var child in e.Children()) ShowElement(child);
    }
}
