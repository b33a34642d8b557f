/*
 * Checks menu-level behaviour that needs no lobby list. The tests cover the loaded configuration,
 * the one music manager that picks a clip per scene, and the music volume kept across a simulated
 * restart. They also cover the window's minimum-size hook, the saved windowed size with its lower
 * bound, and the credentials and token stored in prefs. Every test starts from an empty prefs
 * folder, and Engine.Reset inside a test stands for the next run of the program.
 */
using Assets.Scripts.Audio;
using Assets.Scripts.Common;
using Assets.Scripts.Configuration;
using Assets.Scripts.Core;
using Assets.Scripts.Enums;
using UnityEngine;
using Xunit;

public class MenuTests : Run
{
    [Fact]
    public void SettingsFilePointsAtThisMachine()
    {
        // These values come from the settings file read by ApplicationConfiguration.Load in the
        // Run constructor; the web base URL only has to be present.
        Assert.Equal("http://localhost:5000", ApplicationConfiguration.ApiBaseUrl);
        Assert.Equal("ws://localhost:8181", ApplicationConfiguration.WebSocketUrlIscaroth);
        Assert.NotNull(ApplicationConfiguration.WebBaseUrl);
    }

    [Fact]
    public void MusicFollowsTheScenesWithOneManager()
    {
        // Credits is registered with an empty setup, so it is a scene without its own music and
        // falls back to the "default" clip.
        Engine.RegisterScene("Credits", () => { });
        Load(SceneNames.MainMenu);
        var music = Object.FindFirstObjectByType<AudioSource>();
        Assert.Equal(("menu", 0.15f, true), (music.clip.name, music.volume, music.isPlaying));
        Load(SceneNames.Lobby);
        Assert.Equal("menu", music.clip.name);
        Load(SceneNames.Game);
        Assert.Equal("game", music.clip.name);
        Load("Credits");
        Assert.Equal("default", music.clip.name);
        Load(SceneNames.MainMenu);
        // After a full round of scene loads there is still exactly one object with an
        // AudioManager, so the manager survives loads without being duplicated.
        Assert.Single(Engine.Objects, o => o.GetComponent<AudioManager>());
        AudioManager.Instance.StopMusic();
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void MusicVolumeIsKeptForTheNextRun()
    {
        Load(SceneNames.MainMenu);
        AudioManager.Instance.SetMusicVolume(0.4f);
        Engine.Reset();
        Load(SceneNames.MainMenu);
        Assert.Equal(0.4f, Object.FindFirstObjectByType<AudioSource>().volume);
        // Only the music source's volume is stored and restored; the global AudioListener stays at
        // 1.
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void MinimumWindowSizeHookDoesNotStopTheFrames()
    {
        Load(SceneNames.MainMenu);
        Frame(3);
        Load(SceneNames.Lobby);
        Frame(3);
        Assert.True(Object.FindFirstObjectByType<WindowingMinSize>());
    }

    [Fact]
    public void WindowedModeTakesTheSavedSizeAtLeastTheMinimum()
    {
        // A snapshot saved while windowed at 1600×900 is the size that Windowed mode restores
        // later.
        Screen.SetResolution(1600, 900, FullScreenMode.Windowed);
        Windowing.SaveWindowedSnapshotNow();
        Windowing.SetMode(DisplayMode.ExclusiveFullscreen);
        Assert.Equal(DisplayMode.ExclusiveFullscreen, Windowing.GetCurrentMode());
        Screen.SetResolution(2560, 1440, FullScreenMode.FullScreenWindow);
        Windowing.SaveWindowedSnapshotNow(); // not windowed: nothing saved
        Windowing.SetMode(DisplayMode.Windowed);
        Assert.Equal((DisplayMode.Windowed, 1600, 900), (Windowing.GetCurrentMode(), Screen.width, Screen.height));
        // 800×600 is below the 1280×768 minimum, so switching to Windowed raises the size to the
        // minimum.
        Screen.SetResolution(800, 600, FullScreenMode.Windowed);
        Windowing.SaveWindowedSnapshotNow();
        Windowing.SetMode(DisplayMode.Windowed);
        Assert.Equal((1280, 768), (Screen.width, Screen.height));
    }

    [Fact]
    public void CredentialsAndTokenAreKeptBetweenRuns()
    {
        // The per-test prefs folder starts empty, so no credentials exist yet.
        Assert.False(CredentialsStorage.HasCredentials);
        // A password with a non-ASCII letter and a space must come back unchanged, and saving
        // turns remember-me on.
        CredentialsStorage.Save("a@x.io", "pä ss");
        TokenStorage.Save("t1");
        Engine.Reset();
        CredentialsStorage.Load(out var email, out var password);
        Assert.Equal(("a@x.io", "pä ss", true, "t1"), (email, password, CredentialsStorage.IsRememberMeEnabled, TokenStorage.Get()));
        // A cleared token reads back as an empty string, not null, after restart.
        TokenStorage.Clear();
        Engine.Reset();
        Assert.Equal("", TokenStorage.Get());
    }
}
