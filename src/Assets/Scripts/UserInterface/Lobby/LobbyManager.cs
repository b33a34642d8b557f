/*
 * Drives the lobby screen built with UI Toolkit. Awake finds named elements in the UIDocument,
 * wires their handlers, configures the character list, the create form and the settings panel, and
 * ends by starting a character load. Creating or deleting a character through CharacterService
 * reloads the whole list on success, and each reload clears the selection. The characters list is
 * shared with the ListView as its itemsSource, and selectedCharacter gates Play and Delete. Volume
 * and frame-cap changes take effect as they are made, while display mode and the stored frame-cap
 * choice wait for Save. Play passes the chosen character id and token to GameBootstrap, then loads
 * the game scene.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Audio;
using Assets.Scripts.Common;
using Assets.Scripts.Configuration;
using Assets.Scripts.Core;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using static Assets.Scripts.Network.CharacterService;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Assets.Scripts.UserInterface.Lobby
{
    public class LobbyManager : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key for the frame-cap choice; it stores an index into FpsCaps and the FPS
        /// dropdown, not a frame rate.
        /// </summary>
        private static readonly string PrefFpsCap = "Pref_FpsCap";
        // UI Toolkit
        [SerializeField] private UIDocument uiDocument;
        /// <summary>
        /// Looked up by name in Awake; any of these may be null if the UXML lacks it, so each use
        /// checks for null.
        /// </summary>
        private Button playButton;
        private Button settingsButton;
        private Button supportButton;
        private Button logoutButton;
        private Button exitButton;
        private ListView characterListView;
        private Button deleteCharacterButton;
        private TextField characterNameField;
        private DropdownField characterServerDropdown;
        private Button createCharacterButton;
        private VisualElement settingsPanel;
        private Button settingsCloseButton;
        private Button settingsSaveButton;
        private DropdownField displayModeDropdown;
        private Slider volumeSlider;
        private DropdownField fpsDropdown;

        /// <summary>
        /// Readonly and bound as the ListView's itemsSource, so reloads clear and refill this same
        /// instance and then rebuild the view.
        /// </summary>
        private readonly List<CharacterData> characters = new List<CharacterData>();
        /// <summary>
        /// Set by the ListView selection callback and cleared on every reload; Play and Delete do
        /// nothing while it is null.
        /// </summary>
        private CharacterData selectedCharacter;
        private const string SupportUrl = "https://support.lobby.example";
        private const float VolumeMinimum = 0f;
        private const float VolumeMaximum = 1f;
        /// <summary>
        /// Latest slider value, previewed on the AudioManager without saving and written only by
        /// OnSettingsSaveClicked.
        /// </summary>
        private float pendingVolumeValue;

        /// <summary>
        /// Kept in step with the FPS dropdown choices: 0 means VSync, -1 means uncapped, other
        /// values are target rates; index 2 (60) is the default.
        /// </summary>
        private static readonly int[] FpsCaps = { 0, 30, 60, 120, 144, 165, 240, -1 };
        
        /// <summary>
        /// Configuration is loaded first, before any service request starts. If no UIDocument or
        /// root is found the component disables itself and no handler is wired. Elements are
        /// queried before handlers are attached, and the list and forms are set up before the first
        /// load.
        /// </summary>
        private void Awake()
        {
            ApplicationConfiguration.Load();

            // ----- 1) UIDocument -----
            if (!uiDocument) uiDocument = GetComponent<UIDocument>();
            // After the serialized field and this GameObject's own component, any UIDocument in
            // the scene is tried.
            if (!uiDocument) uiDocument = FindFirstObjectByType<UIDocument>();
            if (!uiDocument)
            {
                Debug.LogError("UIDocument missing");
                enabled = false;
                return;
            }

            // A high sorting order draws this document above other UIDocuments that share its
            // panel settings.
            uiDocument.sortingOrder = 1000;

            // ----- 2) Root VisualElement -----
            var root = uiDocument.rootVisualElement;
            if (root == null)
            {
                Debug.LogError("rootVisualElement is null (assign Lobby.uxml)");
                enabled = false;
                return;
            }

            // ----- 3) POBIERANIE ELEMENTÓW – po NAME wg Twojego UXML -----
            playButton       = root.Q<Button>("PlayButton");
            settingsButton   = root.Q<Button>("SettingsButton");
            supportButton    = root.Q<Button>("SupportButton");
            logoutButton     = root.Q<Button>("LogoutButton");
            exitButton       = root.Q<Button>("ExitButton");
            characterListView = root.Q<ListView>("CharacterListView");
            deleteCharacterButton = root.Q<Button>("DeleteCharacterButton");
            characterNameField  = root.Q<TextField>("CharacterNameField");
            characterServerDropdown = root.Q<DropdownField>("CharacterServerDropdown");
            createCharacterButton = root.Q<Button>("CreateCharacterButton");
            settingsPanel = root.Q<VisualElement>("SettingsPanel");
            if (settingsPanel != null)
            {
                // The panel starts hidden; SetupSettingsPanel hides it again through
                // ToggleSettingsPanel.
                settingsPanel.style.display = DisplayStyle.None;
            }
            settingsCloseButton = root.Q<Button>("SettingsCloseButton");
            settingsSaveButton = root.Q<Button>("SettingsSaveButton");
            displayModeDropdown = root.Q<DropdownField>("DisplayModeDropdown");
            volumeSlider = root.Q<Slider>("VolumeSlider");
            fpsDropdown = root.Q<DropdownField>("FpsDropdown");
            // Each handler is attached only if its element was found, so a missing element just
            // leaves that action unwired.
            if (playButton != null) playButton.clicked += OnPlayClicked;
            if (settingsButton != null)
                settingsButton.clicked += () =>
                {
                    ToggleSettingsPanel(true);
                };
            if (supportButton != null)
                supportButton.clicked += () => Application.OpenURL(SupportUrl);
            if (logoutButton != null)
                logoutButton.clicked += OnLogoutClicked;
            if (exitButton != null) 
                exitButton.clicked += OnExitClicked;
            if (deleteCharacterButton != null)
                deleteCharacterButton.clicked += OnDeleteCharacterClicked;
            if (settingsCloseButton != null)
                settingsCloseButton.clicked += () => ToggleSettingsPanel(false);
            if (settingsSaveButton != null)
                settingsSaveButton.clicked += OnSettingsSaveClicked;
            SetupCharacterListView();
            SetupCreateCharacterForm();
            SetupSettingsPanel();
            // Play and Delete start disabled because nothing is selected yet.
            UpdateCharacterSelectionButtons(false);
            // The load is asynchronous; the list stays empty until its callback fills it.
            StartCoroutine(LoadCharacters());
        }
        
        /// <summary>
        /// Logs an error and leaves the list unconfigured if the view is missing. Rows are built
        /// once by makeItem and refilled by bindItem as they are reused for other indices.
        /// </summary>
        private void SetupCharacterListView()
        {
            if (characterListView == null)
            {
                Debug.LogError("CharacterListView missing");
                return;
            }

            characterListView.itemsSource = characters;
            characterListView.selectionType = SelectionType.Single;
            characterListView.fixedItemHeight = 44;

            characterListView.makeItem = () =>
            {
                var root = new VisualElement
                {
                    style = { flexDirection = FlexDirection.Row, alignItems = Align.Center }
                };

                // Names let bindItem find these labels again with Q when a row is reused.
                var nameLabel = new Label { name = "NameLabel" };
                nameLabel.style.flexGrow = 1;
                nameLabel.style.unityTextAlign = TextAnchor.MiddleLeft;

                var metaLabel = new Label { name = "MetaLabel" };
                metaLabel.style.width = 240;
                metaLabel.style.unityTextAlign = TextAnchor.MiddleRight;

                root.Add(nameLabel);
                root.Add(metaLabel);
                return root;
            };

            characterListView.bindItem = (visualElement, index) =>
            {
                var data = characters[index];
                visualElement.Q<Label>("NameLabel").text = data.Name;
                // Meta text is the server, a bullet, then CreatedAt formatted with the yyyy-MM-dd
                // pattern.
                visualElement.Q<Label>("MetaLabel").text = $"{data.Server} • {data.CreatedAt:yyyy-MM-dd}";
            };

            characterListView.selectionChanged += selectionObjects =>
            {
                // Only the first selected object is kept; an empty selection or a
                // non-CharacterData object leaves selectedCharacter null, which disables Play and
                // Delete.
                selectedCharacter = null;
                foreach (var obj in selectionObjects)
                {
                    selectedCharacter = obj as CharacterData;
                    break;
                }
                UpdateCharacterSelectionButtons(selectedCharacter != null);
            };
        }

        /// <summary>
        /// The server dropdown gets a single fixed choice, preselected at index 0, so a server
        /// value is present whenever the dropdown exists.
        /// </summary>
        private void SetupCreateCharacterForm()
        {
            if (characterServerDropdown != null)
            {
                characterServerDropdown.choices = new List<string> { "Iscaroth" };
                characterServerDropdown.index = 0;
            }

            if (createCharacterButton != null)
            {
                createCharacterButton.clicked += () =>
                {
                    // A missing field or null value yields a null name, and a whitespace-only name
                    // trims to empty; the check below rejects both.
                    var name = characterNameField?.value?.Trim();
                    var server = characterServerDropdown?.value;

                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(server))
                    {
                        return;
                    }

                    StartCoroutine(CharacterService.CreateCharacter(name, server, result =>
                    {
                        // A failed create is ignored: the typed name stays in the field and the
                        // list is not reloaded.
                        if (!result.IsSuccess)
                        {
                            return;
                        }

                        // The field is cleared without raising change events, then the list
                        // reloads to show the new character.
                        characterNameField?.SetValueWithoutNotify(string.Empty);
                        StartCoroutine(LoadCharacters());
                    }));
                };
            }
        }

        /// <summary>
        /// Fills each settings control from current state or saved preferences, and applies the
        /// saved volume and frame cap right away.
        /// </summary>
        private void SetupSettingsPanel()
        {
                   ToggleSettingsPanel(false);

                   if (displayModeDropdown != null)
                   {
                       displayModeDropdown.choices = new List<string>
                       {
                           "Exclusive Fullscreen",
                           "Borderless Fullscreen",
                           "Windowed"
                       };

                       // The current mode's numeric value is used directly as the dropdown index,
                       // clamped to 0..2 so an unexpected value still selects a valid entry.
                       int currentMode = (int)Windowing.GetCurrentMode();
                       displayModeDropdown.index = Mathf.Clamp(currentMode, 0, displayModeDropdown.choices.Count - 1);
                   }

                   if (volumeSlider != null)
                   {
                       volumeSlider.lowValue = VolumeMinimum;
                       volumeSlider.highValue = VolumeMaximum;
                       // Focusable and pickable by position so the slider can take pointer and
                       // keyboard input.
                       volumeSlider.focusable = true;
                       volumeSlider.pickingMode = PickingMode.Position;

                       float savedMusic = PlayerPrefs.GetFloat(AudioManager.PrefMusic, -1f);
                       // A missing saved value (read as -1) falls back to AudioManager's default;
                       // saved values are clamped into 0..1.
                       float initialVolume = savedMusic < 0f ? AudioManager.DefaultVolume : Mathf.Clamp01(savedMusic);
                       pendingVolumeValue = initialVolume;
                       volumeSlider.SetValueWithoutNotify(initialVolume);

                       // The singleton is preferred, with a scene search as fallback; if neither
                       // exists the volume is only shown on the slider.
                       var audioManagerInstance = AudioManager.Instance != null ? AudioManager.Instance : FindFirstObjectByType<AudioManager>();
                       if (audioManagerInstance != null)
                       {
                           audioManagerInstance.SetMusicVolume(initialVolume);
                       }

                       // Each change is previewed with save false, so nothing is persisted until
                       // Save; pendingVolumeValue keeps the value for that.
                       volumeSlider.RegisterValueChangedCallback(evt =>
                       {
                           pendingVolumeValue = evt.newValue;
                           var managerInstance = AudioManager.Instance != null ? AudioManager.Instance : FindFirstObjectByType<AudioManager>();
                           if (managerInstance != null)
                           {
                               managerInstance.SetMusicVolume(pendingVolumeValue, save: false);
                           }
                       });
                   }

            

            if (fpsDropdown != null)
            {
                fpsDropdown.choices = new List<string>
                {
                    "VSync (monitor)",
                    "30",
                    "60",
                    "120",
                    "144",
                    "165",
                    "240",
                    "Uncapped"
                };

                // A missing preference gives index 2 (60 FPS); a stored index outside the list is
                // clamped, e.g. 9 becomes 7 (Uncapped).
                int savedIndex = PlayerPrefs.GetInt(PrefFpsCap, 2);
                savedIndex = Mathf.Clamp(savedIndex, 0, fpsDropdown.choices.Count - 1);
                fpsDropdown.index = savedIndex;

                // The saved cap is applied at startup, not only when the dropdown changes.
                ApplyFrameLimitByIndex(savedIndex);

                fpsDropdown.RegisterValueChangedCallback(evt =>
                {
                    // The dropdown's index is read instead of evt.newValue because FpsCaps is
                    // matched by position; the new cap applies at once but is stored only on Save.
                    int index = fpsDropdown.index;
                    ApplyFrameLimitByIndex(index);
                });
            }
            else
            {
                // Without a dropdown the saved cap is still applied, but an out-of-range index
                // falls back to 60 FPS inside ApplyFrameLimitByIndex instead of being clamped.
                ApplyFrameLimitByIndex(PlayerPrefs.GetInt(PrefFpsCap, 2));
            }
                }


        /// <summary>
        /// Does nothing without a panel. Showing also brings the panel in front of its siblings,
        /// lets it receive pointer events and focuses it; hiding only sets display to None.
        /// </summary>
        private void ToggleSettingsPanel(bool shouldShow)
        {
            if (settingsPanel == null)
            {
                return;
            }

            settingsPanel.style.display = shouldShow ? DisplayStyle.Flex : DisplayStyle.None;

            if (shouldShow)
            {
                settingsPanel.BringToFront();
                settingsPanel.pickingMode = PickingMode.Position;
                settingsPanel.Focus();
            }
        }

        /// <summary>
        /// Commits volume, display mode and frame-cap index, flushes PlayerPrefs and closes the
        /// panel.
        /// </summary>
        private void OnSettingsSaveClicked()
        {
            // Without the dropdown the saved display mode (default 1) is reused; either way the
            // value is clamped to 0..2 before the cast.
            var displayMode = (DisplayMode)Mathf.Clamp(displayModeDropdown != null
                ? displayModeDropdown.index
                : PlayerPrefs.GetInt(Windowing.PreferenceDisplayMode, 1), 0, 2);

            // With an AudioManager the volume goes through SetMusicVolume without the save:false
            // used for previews; otherwise it is written straight to the music preference, clamped
            // to 0..1.
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.SetMusicVolume(pendingVolumeValue);
            }
            else
            {
                PlayerPrefs.SetFloat(AudioManager.PrefMusic, Mathf.Clamp01(pendingVolumeValue));
            }
            Windowing.SetMode(displayMode);
            PlayerPrefs.SetInt(Windowing.PreferenceDisplayMode, (int)displayMode);

            // Stores the index, not the rate; the cap itself was already applied when the dropdown
            // changed.
            int fpsIndex = fpsDropdown != null ? fpsDropdown.index : PlayerPrefs.GetInt(PrefFpsCap, 2);
            PlayerPrefs.SetInt(PrefFpsCap, fpsIndex);

            // Flushes all the preference writes above to disk in one call.
            PlayerPrefs.Save();
            ToggleSettingsPanel(false);
        }
        
        /// <summary>
        /// Replaces the contents of characters in place with the fetched list. A failed request or
        /// null data leaves the list empty rather than keeping the old entries.
        /// </summary>
        private IEnumerator LoadCharacters()
        {
            yield return CharacterService.GetMyCharacters(result =>
            {
                characters.Clear();
                if (result.IsSuccess && result.Data != null)
                {
                    characters.AddRange(result.Data);
                }
                // Rebuild makes the view recreate its rows from the changed list.
                characterListView?.Rebuild();
                // Selection is cleared, in the view too, because the rebuilt list may no longer
                // contain the previously selected character.
                selectedCharacter = null;
                characterListView?.ClearSelection();
                UpdateCharacterSelectionButtons(false);
            });
        }

        /// <summary>
        /// On success the list is reloaded, which also clears the selection; a failed delete
        /// changes nothing.
        /// </summary>
        private void OnDeleteCharacterClicked()
        {
            if (selectedCharacter == null)
            {
                return;
            }

            // The id is read from selectedCharacter when the request starts.
            StartCoroutine(CharacterService.DeleteCharacter(selectedCharacter.CharacterId, result =>
            {
                if (!result.IsSuccess)
                {
                    return;
                }
                StartCoroutine(LoadCharacters());
            }));
        }

        /// <summary>
        /// Play is disabled first so repeated clicks cannot start a second scene load. The id is
        /// passed as a string and the token comes from TokenStorage.
        /// </summary>
        private void OnPlayClicked()
        {
            if (selectedCharacter == null)
            {
                return;
            }

            playButton?.SetEnabled(false);
            GameBootstrap.SelectedCharacterId = selectedCharacter.CharacterId.ToString();
            GameBootstrap.Jwt = TokenStorage.Get();
            var go = uiDocument ? uiDocument.gameObject : null;
            // Destroying the UIDocument's GameObject removes the lobby UI before the scene change;
            // if that GameObject also holds this manager, it is destroyed too.
            if (go) Destroy(go);
            // LoadScene in its default single mode replaces the currently loaded scenes.
            SceneManager.LoadScene(SceneNames.Game);
            
        }

        /// <summary>
        /// Only clears the stored token; the lobby stays on screen.
        /// </summary>
        private void OnLogoutClicked()
        {
            AuthService.Logout();
        }

        /// <summary>
        /// The windowed snapshot and all preferences are flushed before quitting; Application.Quit
        /// has no effect in the editor.
        /// </summary>
        private void OnExitClicked()
        {
            Windowing.SaveWindowedSnapshotNow();
            PlayerPrefs.Save();

            Application.Quit();
        }

        private void UpdateCharacterSelectionButtons(bool hasSelection)
        {
            playButton?.SetEnabled(hasSelection);
            deleteCharacterButton?.SetEnabled(hasSelection);
        }

        /// <summary>
        /// Out-of-range indices fall back to 2 (60 FPS). For example, index 4 gives cap 144, which
        /// turns VSync off and sets targetFrameRate to 144.
        /// </summary>
        private void ApplyFrameLimitByIndex(int index)
        {
            if (index < 0 || index >= FpsCaps.Length) index = 2;
            int cap = FpsCaps[index];

            if (cap == 0)
            {
                // Unity ignores targetFrameRate on desktop while vSyncCount is non-zero, so -1
                // just resets it to the platform default.
                QualitySettings.vSyncCount = 1;
                Application.targetFrameRate = -1;
                return;
            }

            if (cap < 0)
            {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = -1;
                return;
            }

            // VSync must be off for targetFrameRate to take effect.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = cap;
        }
    }
}
