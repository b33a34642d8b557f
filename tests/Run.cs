using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.Scripts.Configuration;
using Assets.Scripts.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a new run of the program: its own prefs folder, no objects, the start's scenes,
/// and the server stand-in in-process when it asks for one.
/// </summary>
public abstract class Run : IDisposable
{
    private StubServer server;

    protected Run()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        Engine.Reset();
        Scenes.Register();
        ApplicationConfiguration.Load();
    }

    protected StubServer Serve()
    {
        server = StubServer.Create(new[] { "--account", "a@x.io:pw", "--account", "b@x.io:pw" });
        server.App.StartAsync().Wait();
        return server;
    }

    public void Dispose()
    {
        Engine.Reset();
        server?.Dispose();
    }

    protected static void Frame(int count = 1)
    {
        for (int i = 0; i < count; i++) Engine.Step(1f / 60f);
    }

    protected static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 5, "timed out");
            Frame();
            Thread.Sleep(2);
        }
    }

    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Frame();
    }

    // Runs a service call as a coroutine of a scene object, to its end.
    protected static void Call(IEnumerator routine)
    {
        bool done = false;
        new GameObject("Caller").AddComponent<Caller>().StartCoroutine(Then(routine, () => done = true));
        Until(() => done);
    }

    // Logs in; the error key on failure, else null.
    protected static string Login(string email = "a@x.io", string password = "pw")
    {
        string error = null;
        Call(AuthService.Login(email, password, _ => { }, key => error = key));
        return error;
    }

    protected static CharacterService.CharacterData Create(string name)
    {
        CharacterService.CharacterData made = null;
        Call(CharacterService.CreateCharacter(name, "Iscaroth", r => made = r.Data));
        return made;
    }

    private static IEnumerator Then(IEnumerator routine, Action done)
    {
        yield return routine;
        done();
    }

    private class Caller : MonoBehaviour { }
}
