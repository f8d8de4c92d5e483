/*
 * Plays a random clip from the attached AudioSource and switches that source on or off to follow
 * the sound setting in ConfigurationManager. Initialize runs once, from OnEnable, Start or the
 * first Play. It subscribes to setting changes and applies the current setting straight away, and
 * OnDestroy removes the subscription.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundSource : MonoBehaviour {

    public AudioClip[] clips = new AudioClip[0];
    public bool isMusic = false;

    private AudioSource audio;
    /// <summary>
    /// Holds the result of the last setting check so that OnEnable and OnDisable can apply it again
    /// to the AudioSource.
    /// </summary>
    private bool shouldAudioBeEnabled = false;
    private bool isInitialized = false;

    public bool isPlaying {
        get { return audio.isPlaying; }
    }

    public float volume {
        get { return audio.volume; }
        set { audio.volume = value; }
    }

    public float maxDistance {
        get { return audio.maxDistance; }
        set { audio.maxDistance = value; }
    }

    void Initialize() {

        if (isInitialized) {
            return;
        }

        audio = GetComponent<AudioSource>();
        ConfigurationManager.Instance.OnConfigurationChanged += OnConfigurationChanged;
        OnConfigurationChanged();

        isInitialized = true;
    }

    public bool IsPlaying() {
        return audio.isPlaying;
    }

    void OnConfigurationChanged() {
        if (isMusic) {
            shouldAudioBeEnabled = true;
        } else if (audio != null) {
            shouldAudioBeEnabled = ConfigurationManager.Instance.sound;
            audio.enabled = shouldAudioBeEnabled;
        }
    }

    void OnDestroy() {
        ConfigurationManager.Instance.OnConfigurationChanged -= OnConfigurationChanged;
    }

    void OnDisable() {
        audio.enabled = shouldAudioBeEnabled;
    }

    void OnEnable() {
        Initialize();
        audio.enabled = shouldAudioBeEnabled;
    }

    public void Play(float delay = 0) {

        if (!isInitialized) {
            Initialize();
        }

        // When the sound setting has switched the source off, Play returns without doing anything.
        if (!audio.enabled) {
            return;
        }

        // With no clips the clip already on the AudioSource plays again; with three clips,
        // Random.Range(0, 3) picks index 0, 1 or 2 because the int upper bound is exclusive.
        if (clips.Length > 0) {
            audio.clip = clips[Random.Range(0, clips.Length)];
        }

        if (delay <= 0) {
            audio.Play();
        } else {
            audio.PlayDelayed(delay);
        }
    }

    void Start() {
        Initialize();
    }

    public void Stop() {
        audio.Stop();
    }
}
