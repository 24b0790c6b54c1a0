// Does the engine's (host's) part for the viewer, and no more: as the Unity player loads the viewer's scene, it makes the
// objects the start (Main.Awake/Start) reads, with their serialized fields, and runs the player loop until Application.Quit.
// It logs its start and, at the quit, what it saw (stdout).
using System;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Config;
using Assets.Scripts.Core;
using Assets.Scripts.OptionalController;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using UnityEngine.UI;

static class Player
{
    static int Main(string[] args)
    {
        var exceptions = 0;
        Application.logMessageReceived += (text, trace, type) => { if (type == LogType.Exception) exceptions++; };
        Console.WriteLine("Player: start" + (args.Length > 0 ? " with " + args[0] : ""));

        var cover = new GameObject("Cover");
        Make<Main>("Main", m => m.Cover = cover);
        Make<JoyStickSwitch>("JoyStickSwitch", j =>
        {
            Set(j, "JoyStickLeft", new GameObject("JoyStickLeft", typeof(Canvas)));
            Set(j, "JoyStickRight", new GameObject("JoyStickRight", typeof(Canvas)));
        });
        Make<ConfigWindow>("ConfigWindow");
        Make<PopupBackground>("PopupBackground", null, typeof(Canvas), typeof(Image));
        Make<UserInputController>("UserInputController", null, typeof(TapGesture), typeof(ScreenTransformGesture));

        Application.quitting += () => Console.WriteLine(
            $"Player: quit requested; cover {(cover.activeSelf ? "up" : "down")}, tool mode {ToolShowModeManager.Instance.Mode}, {exceptions} exception(s) logged");
        PlayerLoop.Run();
        Console.WriteLine($"Player: ended after {Time.frameCount} frame(s)");
        return 0;
    }

    // A scene object: made inactive, its behaviour's serialized fields set, then activated (Awake, OnEnable).
    static void Make<T>(string name, Action<T> fields = null, params Type[] beside) where T : MonoBehaviour
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var t in beside) go.AddComponent(t);
        var behaviour = go.AddComponent<T>();
        fields?.Invoke(behaviour);
        go.SetActive(true);
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
