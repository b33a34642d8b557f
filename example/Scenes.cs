using System;
using System.IO;
using Assets.Scripts.Audio;
using Assets.Scripts.Common;
using Assets.Scripts.Configuration;
using Assets.Scripts.Core;
using Assets.Scripts.Network;
using Assets.Scripts.UserInterface.Language;
using Assets.Scripts.UserInterface.Lobby;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

/// <summary>
/// The scenes as the editor would build them, and the project's locales.
/// </summary>
public static class Scenes
{
    public static string Email, Password;

    public static void Register()
    {
        if (LocalizationSettings.AvailableLocales.Locales.Count == 0)
        {
            LocalizationSettings.AvailableLocales.Locales.Add(Locale.CreateLocale("en"));
            LocalizationSettings.AvailableLocales.Locales.Add(Locale.CreateLocale("pl"));
        }

        Engine.RegisterScene(SceneNames.MainMenu, () =>
        {
            var audio = new GameObject("Audio");
            audio.AddComponent<AudioSource>();
            var manager = audio.AddComponent<AudioManager>();
            Engine.SetField(manager, "defaultTrack", new AudioClip { name = "default" });
            Engine.SetField(manager, "menuLobbyTrack", new AudioClip { name = "menu" });
            Engine.SetField(manager, "gameplayTrack", new AudioClip { name = "game" });
            new GameObject("Windowing").AddComponent<WindowingMinSize>();
            new GameObject("Language").AddComponent<LanguageSwitcher>();
            if (Email != null) new GameObject("Login").AddComponent<Login>();
        });

        Engine.RegisterScene(SceneNames.Lobby, () =>
        {
            var lobby = new GameObject("Lobby");
            lobby.AddComponent<UIDocument>().visualTreeAsset = new VisualTreeAsset(Path.Combine(AppContext.BaseDirectory, "Assets", "UI", "Lobby.uxml"));
            lobby.AddComponent<LobbyManager>();
        });

        Engine.RegisterScene(SceneNames.Game, () =>
        {
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraFollow>();
            var player = new GameObject("Player");
            var tag = new GameObject("NameTag");
            tag.transform.parent = player.transform;
            var nameTag = tag.AddComponent<NameTag>();
            nameTag.target = player.transform;
            nameTag.label = tag.AddComponent<TextMeshProUGUI>();
            Engine.Prefab(player);
            new GameObject("Network").AddComponent<NetworkClient>().playerPrefab = player;
        });
    }

    /// <summary>
    /// Logs in with the start's credentials: on success they are remembered and the lobby opens;
    /// a failure prints the error key and ends the program.
    /// </summary>
    private class Login : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine(AuthService.Login(Email, Password, _ =>
            {
                CredentialsStorage.Save(Email, Password);
                SceneManager.LoadScene(SceneNames.Lobby);
            }, errorKey =>
            {
                Console.WriteLine("Login failed: " + errorKey);
                Application.Quit();
            }));
        }
    }
}
