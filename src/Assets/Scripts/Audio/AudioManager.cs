/*
 * Plays looping background music through one AudioSource that survives scene changes, choosing the
 * clip from each loaded scene's name. The first instance becomes Instance, and later copies
 * destroy themselves in Awake. Awake routes the source to a mixer group, restores the saved 0..1
 * volume and starts the default clip. Start and each sceneLoaded event then pick the clip for the
 * scene. Volume goes to an exposed mixer parameter in decibels, or to the source's own volume when
 * that parameter can't be set.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Audio
{
    /// <summary>
    /// The low execution order runs this Awake, and so sets Instance, before scripts at the default
    /// order run theirs.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        [SerializeField] private AudioMixer mixer;
        [SerializeField] private AudioMixerGroup musicGroup;
        [SerializeField] private string musicParam = "MusicVol";

        [SerializeField] private AudioSource musicSource;

        // Tracks
        [SerializeField] private AudioClip defaultTrack;      // fallback BGM
        [SerializeField] private AudioClip menuLobbyTrack;    // MainMenu + Lobby
        [SerializeField] private AudioClip gameplayTrack;     // Game

        public const string PrefMusic = "settings.music";
        public const float DefaultVolume = 0.15f;

        public float CurrentVolume01 { get; private set; } = 1f;

        private void Awake()
        {
            // A duplicate removes its whole GameObject and skips all of the setup below.
            if (Instance != null) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            if (musicSource == null) musicSource = GetComponent<AudioSource>();
            if (musicSource == null) musicSource = gameObject.AddComponent<AudioSource>();

            musicSource.playOnAwake = false;
            musicSource.loop = true;

            // Prefer assigning the "Music" group in the Inspector (recommended).
            // Optional fallback if left empty:
            if (musicGroup == null && mixer != null)
            {
                var groups = mixer.FindMatchingGroups("Master");
                if (groups != null && groups.Length > 0)
                    musicGroup = groups[0];
            }

            if (musicGroup != null)
                musicSource.outputAudioMixerGroup = musicGroup;

            // Restore persisted 0..1 UI value (default = 15%)
            float v = PlayerPrefs.HasKey(PrefMusic) ? PlayerPrefs.GetFloat(PrefMusic) : DefaultVolume;
            SetMusicVolume(v, save: false);

            // Initial clip (your default)
            if (defaultTrack != null)
                musicSource.clip = defaultTrack;

            // Start something if clip exists
            if (musicSource.clip != null && !musicSource.isPlaying)
                musicSource.Play();
        }

        private void OnEnable() => SceneManager.sceneLoaded += OnSceneLoaded;
        private void OnDisable() => SceneManager.sceneLoaded -= OnSceneLoaded;

        /// <summary>
        /// PlayMusic leaves an already playing matching clip alone, so the clip started in Awake is
        /// replaced only if this scene wants a different one.
        /// </summary>
        private void Start()
        {
            // Apply immediately on boot (e.g., MainMenu)
            ApplyTrackForScene(SceneManager.GetActiveScene().name);
            // ensure mixer is in sync
            SetMusicVolume(CurrentVolume01, save: false);
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            ApplyTrackForScene(scene.name);
        }

        private void ApplyTrackForScene(string sceneName)
        {
            // MainMenu and Lobby share one clip, so moving between them keeps it playing without a
            // restart.
            if (sceneName == SceneNames.MainMenu || sceneName == SceneNames.Lobby)
            {
                // Menu/Lobby track (fallback to default if not assigned)
                PlayMusic(menuLobbyTrack != null ? menuLobbyTrack : defaultTrack);
            }
            else if (sceneName == SceneNames.Game)
            {
                // There is no fallback here, so a null gameplayTrack stops the music in the Game
                // scene.
                PlayMusic(gameplayTrack);
            }
            else
            {
                PlayMusic(defaultTrack); // could be null to stop music
            }
        }

        public void SetMusicVolume(float value01)
        {
            SetMusicVolume(value01, save: true);
        }

        public void SetMusicVolume(float value01, bool save)
        {
            value01 = Mathf.Clamp01(value01);
            // Worked mapping: 1 gives 0 dB, the default 0.15 gives about -16.5 dB, and 0 is
            // floored to 0.0001, giving -80 dB.
            CurrentVolume01 = value01;

            // dB mapping; keep effectively silent at 0.
            float db = Mathf.Log10(Mathf.Max(0.0001f, value01)) * 20f;

            // SetFloat returns false when the mixer has no exposed parameter of that name, and
            // that false selects the fallback below.
            bool mixerSet = false;
            if (mixer != null && !string.IsNullOrEmpty(musicParam))
                mixerSet = mixer.SetFloat(musicParam, db);

            // Fallback path (no mixer parameter set), so the volume is applied once:
            if (musicSource != null && !mixerSet)
                musicSource.volume = CurrentVolume01;

            if (save)
            {
                PlayerPrefs.SetFloat(PrefMusic, CurrentVolume01);
                PlayerPrefs.Save();
            }
        }

        public void PlayMusic(AudioClip clip)
        {
            if (musicSource == null) return;
            // A null clip stops playback but leaves the previous clip assigned.
            if (clip == null)
            {
                if (musicSource.isPlaying) musicSource.Stop();
                return;
            }
            // The clip is reassigned only when it changes and played only when idle, so a running
            // matching track does not restart.
            if (musicSource.clip != clip)
                musicSource.clip = clip;
            if (!musicSource.isPlaying)
                musicSource.Play();
        }

        public void StopMusic()
        {
            if (musicSource != null)
                musicSource.Stop();
        }
    }
}
