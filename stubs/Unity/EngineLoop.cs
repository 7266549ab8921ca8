// Stand-in for Unity's player loop (no Unity here): frames on a simulated clock, coroutines, Input, Application, Debug, SystemInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class EngineLoop
{
    public static float Step = 0.02f;
    internal static double now; // simulated seconds (double: waits do not drift)
    internal static int frame;
    internal static event Action FrameEnded, Resetting;

    public static void Frame()
    {
        frame++;
        Time.time = (float)(now += Time.deltaTime = Step);
        Input.BeginFrame();
        Send("Start");
        Send("Update");
        Physics.Move();
        Coroutine.Step();
        Physics.Contacts();
        Send("LateUpdate");
        World.DestroyDue();
        SceneManager.LoadPending();
        FrameEnded?.Invoke();
        Input.Clear(false);
    }

    // Start goes once, to the scripts not started yet; Update and LateUpdate to started ones.
    static void Send(string message)
    {
        bool start = message == "Start";
        foreach (var mb in World.Scripts())
            if (mb.live && mb.started != start)
            {
                mb.started = true;
                World.Send(mb, message);
            }
    }

    public static void Run(float seconds)
    {
        for (double end = now + seconds - 1e-6; now < end && Application.isPlaying;) Frame();
    }

    public static bool RunUntil(Func<bool> condition, float maxSeconds)
    {
        for (double end = now + maxSeconds - 1e-6; !condition() && now < end;) Frame();
        return condition();
    }

    public static void Reset()
    {
        World.Clear();
        Coroutine.all.Clear();
        Physics.Clear();
        SceneManager.Clear();
        Input.Clear(true);
        Debug.Messages.Clear();
        Application.OpenedURLs.Clear();
        Application.isPlaying = true;
        Time.time = (float)(now = 0);
        Resetting?.Invoke();
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
}

public class YieldInstruction { }
public sealed class WaitForEndOfFrame : YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class AsyncOperation : YieldInstruction
{
    public virtual bool isDone => true;
    internal virtual void Wait() { }
}

public sealed class Coroutine : YieldInstruction
{
    internal static readonly List<Coroutine> all = new List<Coroutine>();
    internal MonoBehaviour owner;
    internal bool done;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    object wait;
    double since;
    int frame;

    Coroutine() { }

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
        if (!owner || !owner.gameObject.activeInHierarchy || owner.gameObject.IsAsset)
        {
            Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
            return null;
        }
        var c = new Coroutine { owner = owner };
        c.stack.Push(routine);
        all.Add(c);
        c.Advance();
        return c;
    }

    internal static void StopAll(Func<Coroutine, bool> which) => all.ForEach(c => c.done |= which(c));

    internal static void Step()
    {
        foreach (var c in all.ToArray())
            if (!c.done && c.Ready()) c.Advance();
        all.RemoveAll(c => c.done);
    }

    // Every wait lasts at least until the next frame.
    bool Ready()
    {
        if (frame == EngineLoop.frame) return false;
        if (wait is WaitForSeconds s) return EngineLoop.now - since >= s.seconds - 1e-5;
        if (wait is Coroutine c) return c.done;
        (wait as AsyncOperation)?.Wait();
        return !(wait is AsyncOperation op) || op.isDone;
    }

    // Runs the routine (and IEnumerators it yields, nested) up to its next wait.
    void Advance()
    {
        while (!done)
        {
            var top = stack.Peek();
            try
            {
                if (!top.MoveNext())
                {
                    stack.Pop();
                    done |= stack.Count == 0;
                    continue;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
            }
            if (done) return;
            if (top.Current is IEnumerator inner) stack.Push(inner);
            else
            {
                (wait, since, frame) = (top.Current, EngineLoop.now, EngineLoop.frame);
                return;
            }
        }
    }
}

// The value is the key's character, which is also its name for GetKeyDown(string).
public enum KeyCode
{
    None = 0,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}

public static class Input
{
    static readonly HashSet<string> next = new HashSet<string>(), down = new HashSet<string>();

    // The key is down during the next frame only.
    public static void PressKey(string name) => next.Add(name.ToLowerInvariant());
    public static void PressKey(KeyCode key) => PressKey(((char)key).ToString());
    public static bool GetKeyDown(string name) => down.Contains(name.ToLowerInvariant());
    public static bool GetKeyDown(KeyCode key) => GetKeyDown(((char)key).ToString());

    internal static void BeginFrame()
    {
        down.UnionWith(next);
        next.Clear();
    }

    internal static void Clear(bool pressed)
    {
        down.Clear();
        if (pressed) next.Clear();
    }
}

public static class Application
{
    public static List<string> OpenedURLs = new List<string>();
    public static bool isEditor { get; set; }
    public static bool isPlaying { get; internal set; } = true;
    public static void Quit() => isPlaying = false;

    // No browser here: the address is printed and recorded.
    public static void OpenURL(string url)
    {
        Console.WriteLine("OpenURL: " + url);
        OpenedURLs.Add(url);
    }
}

public static class Debug
{
    public static List<string> Messages = new List<string>();
    public static void Log(object message) => Write("", message);
    public static void LogWarning(object message) => Write("Warning: ", message);
    public static void LogError(object message) => Write("Error: ", message);

    internal static void LogException(Exception e)
    {
        LogError(e.GetType().Name + ": " + e.Message);
        Console.WriteLine(e.StackTrace);
    }

    static void Write(string kind, object message)
    {
        var text = kind + (message?.ToString() ?? "Null");
        Console.WriteLine(text);
        Messages.Add(text);
    }
}

public enum DeviceType { Unknown, Handheld, Console, Desktop }

// Real values from this machine.
public static class SystemInfo
{
    public static string operatingSystem => RuntimeInformation.OSDescription;
    public static string deviceModel => Read("/sys/class/dmi/id/product_name") ?? RuntimeInformation.OSArchitecture.ToString();
    public static string deviceName => Environment.MachineName;
    public static DeviceType deviceType => DeviceType.Desktop;

    public static string deviceUniqueIdentifier => Read("/etc/machine-id") ?? Read("/var/lib/dbus/machine-id") ?? Environment.MachineName;

    static string Read(string path) => File.Exists(path) && File.ReadAllText(path).Trim() is var s && s.Length > 0 ? s : null;
}
