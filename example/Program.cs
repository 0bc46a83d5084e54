// The player: defines the scenes, loads the first one, steps frames of 1/60 s and turns the lines
// typed on standard input into keyboard, mouse and pointer input (see README).
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// quit is set either by Unity's quitting event or by the quit command, and the read loop checks it
// before each line.
bool quit = false;
Application.quitting += () => quit = true;
GameScenes.Define();
// A frame is stepped right after the load request, so the entry scene starts before the first
// input line is read.
SceneManager.LoadSceneAsync("GameEntryPoint", LoadSceneMode.Single);
EngineLoop.Step();

string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    // A blank or spaces-only line gives no words and is skipped without being echoed.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;

    Console.WriteLine($"> {line}");
    // Only bad numbers or key names, unknown commands and missing words (a too-short line fails on
    // words[n]) are reported, and the loop goes on; any other exception leaves the loop.
    try
    {
        Execute(words);
    }
    catch (Exception exception) when (exception is FormatException or ArgumentException or IndexOutOfRangeException)
    {
        Console.WriteLine($"Can't do '{line}': {exception.Message}");
    }
}

void Execute(string[] words)
{
    switch (words[0])
    {
        case "key":
            // "key down a" presses A, and any word other than "down" releases it; the key name is
            // parsed ignoring case.
            InputDevicesState.SetKey(Enum.Parse<Key>(words[2], true), words[1] == "down");
            break;
        // "mouse move 10 20" moves the pointer; every other mouse line is a button command, such
        // as "mouse up 0".
        case "mouse" when words[1] == "move":
            InputDevicesState.MoveMouse(new Vector2(Number(words[2]), Number(words[3])));
            break;
        case "mouse":
            InputDevicesState.SetMouseButton(int.Parse(words[2]), words[1] == "down");
            break;
        case "scroll":
            InputDevicesState.Scroll(Number(words[1]));
            break;
        case "click":
            // A control's name or label may contain spaces, so the rest of the line is joined back
            // with single spaces.
            Click(string.Join(' ', words.Skip(1)));
            break;
        case "wait":
            // wait and screen return before the trailing step: wait runs its own frames and screen
            // only reads.
            EngineLoop.Run(Number(words[1]));
            return;
        case "screen":
            PrintScreen();
            return;
        case "quit":
            quit = true;
            return;
        default:
            throw new ArgumentException("unknown command");
    }
    // Each input command is followed by one frame, so the change is seen before the next line.
    EngineLoop.Step();
}

void Click(string name)
{
    // The first active control whose object name or label matches is taken; the search order is
    // unsorted, so two controls with the same text are ambiguous.
    Selectable control = Object.FindObjectsByType<Selectable>(FindObjectsSortMode.None)
        .FirstOrDefault(s => s.isActiveAndEnabled && (s.name == name || Label(s) == name));
    // The message also covers a control that exists but that the pointer simulator could not
    // click.
    if (control == null || !PointerSimulator.Click(control.gameObject))
        Console.WriteLine($"No control '{name}' that a pointer can reach");
}

// Texts outside controls, then a line per control: its kind, name, [label] and state.
void PrintScreen()
{
    foreach (TMP_Text text in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
        if (text.isActiveAndEnabled && !string.IsNullOrWhiteSpace(text.text) && text.GetComponentInParent<Selectable>() == null)
            Console.WriteLine($"  text: {text.text}");
    foreach (Selectable control in Object.FindObjectsByType<Selectable>(FindObjectsSortMode.None))
        if (control.isActiveAndEnabled)
            Console.WriteLine($"  {Describe(control)}{(PointerSimulator.CanReach(control.gameObject) && control.IsInteractable() ? "" : " (locked)")}");
}

static string Describe(Selectable control) => control switch
{
    Slider slider => $"slider: {slider.name} [{Label(slider)}] {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}",
    Toggle toggle => $"toggle: {toggle.name} [{Label(toggle)}] {(toggle.isOn ? "on" : "off")}",
    TMP_Dropdown dropdown => $"dropdown: {dropdown.name} [{Label(dropdown)}] {dropdown.captionText?.text}",
    _ => $"button: {control.name} [{Label(control)}]"
};

// The label is the first TMP_Text on the control or under it; with none it is null and prints as
// empty brackets.
static string Label(Selectable control) => control.GetComponentInChildren<TMP_Text>()?.text;

// The invariant culture makes "0.5" parse the same whatever the machine's locale.
static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
