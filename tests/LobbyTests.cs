/*
 * Drives the lobby scene end to end against the in-process stub server. Each test logs in and
 * creates any characters through direct service calls, then loads the lobby and waits until the
 * server has logged a GET and the list shows one row per character. After that it presses the UI
 * controls and checks the active scene, the screen and frame settings, the audio volume and the
 * stored prefs. A call to Engine.Reset stands for a restart of the program, so values seen after
 * it must have been saved.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Audio;
using Assets.Scripts.Common;
using Assets.Scripts.Core;
using Assets.Scripts.Enums;
using Assets.Scripts.Configuration;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

public class LobbyTests : Run
{
    /// <summary>
    /// Shadows the base class's private field; Serve also sets that one, so the base Dispose still
    /// stops the server.
    /// </summary>
    private StubServer server;
    /// <summary>
    /// Id of the first character made by Open, or the default Guid when Open gets no names.
    /// </summary>
    private Guid first;

    // Logged in as the start does, with the characters made first, then in the lobby with its list loaded.
    private VisualElement Open(params string[] characters)
    {
        // `??=` keeps the running server when one test calls Open a second time after
        // Engine.Reset, as the settings-save test does.
        server ??= Serve();
        Load(SceneNames.MainMenu);
        Login();
        // Characters are made after login but before the lobby loads, so the lobby's first GET
        // returns them. ToList forces every create to run in order before FirstOrDefault, which
        // yields null on no names and so falls back to default.
        first = characters.Select(Create).ToList().FirstOrDefault()?.CharacterId ?? default;
        Load(SceneNames.Lobby);
        var root = Object.FindFirstObjectByType<UIDocument>().rootVisualElement;
        // With no characters the row count is already 0, so only the logged GET makes this wait
        // for the list load.
        Until(() => server.Log.Any(l => l.StartsWith("GET")) && Rows(root).Length == characters.Length);
        Frame(5);
        return root;
    }

    /// <summary>
    /// Flattens each row into its labels joined by " | ", e.g. "Ala" and "Iscaroth • 2025-01-31"
    /// give "Ala | Iscaroth • 2025-01-31".
    /// </summary>
    private static string[] Rows(VisualElement root) =>
        root.Q<ListView>("CharacterListView").Children().Select(r => string.Join(" | ", r.Children().OfType<Label>().Select(l => l.text))).ToArray();

    [Fact]
    public void ListShowsNameServerAndDate()
    {
        var root = Open("Ala", "Ola");
        // Creation day is compared in UTC with the yyyy-MM-dd format; Iscaroth is the server name
        // Create sends.
        var day = DateTime.UtcNow.ToString("yyyy-MM-dd");
        Assert.Equal(new[] { $"Ala | Iscaroth • {day}", $"Ola | Iscaroth • {day}" }, Rows(root));
    }

    [Fact]
    public void CreateAddsAndClearsTheFieldBlankSendsNothing()
    {
        var root = Open();
        var field = root.Q<TextField>("CharacterNameField");
        // A name of only spaces must be refused on the client, so no POST reaches the server log.
        field.value = "   ";
        root.Q<Button>("CreateCharacterButton").Click();
        Frame(5);
        Assert.DoesNotContain(server.Log, l => l.StartsWith("POST /api/characters"));
        // Surrounding spaces are trimmed, so the row starts with "Ala", and a successful create
        // empties the field.
        field.value = " Ala ";
        root.Q<Button>("CreateCharacterButton").Click();
        Until(() => Rows(root).Length == 1);
        Assert.StartsWith("Ala | Iscaroth", Rows(root)[0]);
        Assert.Equal("", field.value);
    }

    [Fact]
    public void SelectionEnablesPlayAndDeleteDeleteRemovesIt()
    {
        var root = Open("Ala", "Ola");
        var play = root.Q<Button>("PlayButton");
        var delete = root.Q<Button>("DeleteCharacterButton");
        // With no selection both buttons start disabled; selecting row 0 enables them, and
        // deleting that row clears the selection again.
        Assert.False(play.enabledInHierarchy || delete.enabledInHierarchy);
        root.Q<ListView>("CharacterListView").selectedIndex = 0;
        Assert.True(play.enabledInHierarchy && delete.enabledInHierarchy);
        delete.Click();
        Until(() => Rows(root).Length == 1);
        Assert.StartsWith("Ola", Rows(root)[0]);
        Assert.False(delete.enabledInHierarchy);
    }

    [Fact]
    public void PlayEntersTheGameWithTheSelectedCharacter()
    {
        var root = Open("Ala");
        root.Q<ListView>("CharacterListView").selectedIndex = 0;
        root.Q<Button>("PlayButton").Click();
        Frame();
        Assert.Equal(SceneNames.Game, SceneManager.GetActiveScene().name);
        // The game receives the stored token and the id of the selected character as its string
        // form.
        Assert.Equal(TokenStorage.Get(), GameBootstrap.Jwt);
        Assert.Equal(first.ToString(), GameBootstrap.SelectedCharacterId);
        // The lobby's UIDocument is gone once the game scene is active.
        Assert.False(Object.FindFirstObjectByType<UIDocument>());
    }

    [Fact]
    public void SaveKeepsDisplayModeVolumeAndFrameCap()
    {
        var root = Open();
        // Defaults on a fresh prefs folder are volume 0.15 and a 60 fps cap with vsync off.
        Assert.Equal(0.15f, root.Q<Slider>("VolumeSlider").value);
        Assert.Equal((60, 0), (Application.targetFrameRate, QualitySettings.vSyncCount));
        root.Q<Button>("SettingsButton").Click();
        Assert.Equal(DisplayStyle.Flex, root.Q<VisualElement>("SettingsPanel").style.display);
        root.Q<DropdownField>("DisplayModeDropdown").index = (int)DisplayMode.Windowed;
        root.Q<Slider>("VolumeSlider").value = 0.5f;
        // FPS entry 0 takes effect before saving: targetFrameRate -1 with vSyncCount 1.
        root.Q<DropdownField>("FpsDropdown").index = 0;
        Assert.Equal((-1, 1), (Application.targetFrameRate, QualitySettings.vSyncCount));
        root.Q<Button>("SettingsSaveButton").Click();
        Assert.Equal(DisplayStyle.None, root.Q<VisualElement>("SettingsPanel").style.display);
        // Saving Windowed gives the 1280×768 size that MenuTests shows as the minimum.
        Assert.Equal((DisplayMode.Windowed, 1280, 768), (Windowing.GetCurrentMode(), Screen.width, Screen.height));
        Engine.Quit();
        Engine.Reset();
        // Setting 30 before reopening proves that the -1 seen later was read back from the saved
        // settings.
        Application.targetFrameRate = 30;
        root = Open();
        Assert.Equal((0.5f, 0.5f), (root.Q<Slider>("VolumeSlider").value, Object.FindFirstObjectByType<AudioSource>().volume));
        Assert.Equal((-1, 1), (Application.targetFrameRate, QualitySettings.vSyncCount));
        Assert.Equal(DisplayMode.Windowed, Windowing.GetCurrentMode());
    }

    [Fact]
    public void VolumeIsHeardAtOnceButKeptOnlyBySave()
    {
        var root = Open();
        root.Q<Button>("SettingsButton").Click();
        // The slider changes the AudioSource at once, but closing without saving leaves the stored
        // pref at the default.
        root.Q<Slider>("VolumeSlider").value = 0.8f;
        Assert.Equal(0.8f, Object.FindFirstObjectByType<AudioSource>().volume);
        root.Q<Button>("SettingsCloseButton").Click();
        Engine.Reset();
        Assert.Equal(AudioManager.DefaultVolume, PlayerPrefs.GetFloat(AudioManager.PrefMusic));
    }

    [Fact]
    public void SupportOpensThePageLogoutClearsTheToken()
    {
        var root = Open();
        var printed = new StringWriter();
        // Standard output is captured to read the OpenURL line, then restored with AutoFlush so
        // later output is not held back.
        Console.SetOut(printed);
        root.Q<Button>("SupportButton").Click();
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        Assert.Contains("OpenURL https://", printed.ToString());
        root.Q<Button>("LogoutButton").Click();
        Engine.Reset();
        // After logout and a simulated restart, the stored token reads as an empty string.
        Assert.Equal("", TokenStorage.Get());
    }

    [Fact]
    public void ExitSavesTheWindowedSizeAndQuits()
    {
        var root = Open();
        // Exit must record the current 1500×1000 windowed size, so a later switch from fullscreen
        // back to windowed restores it.
        Screen.SetResolution(1500, 1000, FullScreenMode.Windowed);
        root.Q<Button>("ExitButton").Click();
        Assert.True(Engine.QuitRequested);
        Engine.Reset();
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        Windowing.SetMode(DisplayMode.Windowed);
        Assert.Equal((1500, 1000), (Screen.width, Screen.height));
    }
}
