/*
 * Scene-persistent singleton that owns the game's AudioSources and gates them on two settings,
 * music and sound, kept in PlayerPrefs as 1 or 0 and defaulting to on. Effects play only while
 * sound is on. The menu and battle tracks start only while music is on and they are not already
 * playing. Logo music, loading music and the stop methods ignore both settings.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    public static MusicManager Instance { get; private set; }

    [SerializeField]
    private AudioSource _logoMusic;
    [SerializeField]
    private AudioSource _loadingMusic;
    [SerializeField]
    private AudioSource _menuMusic;
    [SerializeField]
    private AudioSource _click;
    [SerializeField]
    private AudioSource _clothOn;
    [SerializeField]
    private AudioSource _clothOff;
    [SerializeField]
    private AudioSource _startRound;
    [SerializeField]
    private AudioSource _hpBurn;
    [SerializeField]
    private AudioSource _battleMusic;
    [SerializeField]
    private AudioSource _found;
    [SerializeField]
    private AudioSource _won;
    [SerializeField]
    private AudioSource _lost;
    [SerializeField]
    private AudioSource _achievement;
    [SerializeField]
    private AudioSource _gems;
    [SerializeField]
    private AudioSource _energyOut;
    [SerializeField]
    private AudioSource _energyRecharge;
    [SerializeField]
    private AudioSource _levelUp;

    /// <summary>
    /// Plays whatever clip UseFreeAudioSource is given; each call replaces the clip and restarts
    /// the source, cutting off any clip still playing.
    /// </summary>
    [SerializeField] private AudioSource _freeAudioSource;
    
    /// <summary>
    /// Mirrors of the "music" and "sound" keys; any stored value other than 1 reads as off.
    /// </summary>
    private bool music;
    private bool sound;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
        // A missing key is written as 1, so on first launch both settings start on.
        if (PlayerPrefs.HasKey("music"))
        {
            if (PlayerPrefs.GetInt("music") == 1)
            {
                music = true;
            }
            else
            {
                music = false;
            }
        }
        else
        {
            PlayerPrefs.SetInt("music", 1);
            music = true;
        }
        if (PlayerPrefs.HasKey("sound"))
        {
            if (PlayerPrefs.GetInt("sound") == 1)
            {
                sound = true;
            }
            else
            {
                sound = false;
            }
        }
        else
        {
            PlayerPrefs.SetInt("sound", 1);
            sound = true;
        }
    }

    /// <summary>
    /// Saves 0 and stops both tracks; the logo and loading sources are not stopped.
    /// </summary>
    public void DisableMusic()
    {
        music = false;
        PlayerPrefs.SetInt("music", 0);
        _menuMusic.Stop();
        _battleMusic.Stop();
    }

    public void EnableMusic()
    {
        music = true;
        PlayerPrefs.SetInt("music", 1);
        // Play is called directly, not through BattleMusic or MenuMusic, so a track already
        // playing restarts. The choice depends on GameController reporting a search in progress.
        if (GameController.Instance.IsSearching)
        {
            _battleMusic.Play();
        }
        else
        {
            _menuMusic.Play();
        }
    }

    public bool IsMusicEnabled()
    {
        return music;
    }

    /// <summary>
    /// Only changes the flag; effects already playing are not stopped.
    /// </summary>
    public void DisableSound()
    {
        sound = false;
        PlayerPrefs.SetInt("sound", 0);
    }

    public void EnableSound()
    {
        sound = true;
        PlayerPrefs.SetInt("sound", 1);
    }

    public bool IsSoundEnabled()
    {
        return sound;
    }

    public void LogoMusic()
    {
        _logoMusic.Play();
    }

    public void LoadingMusic()
    {
        _loadingMusic.Play();
    }

    public void Click()
    {
        if (sound)
        {
            _click.Play();
        }
    }

    public void MenuMusic()
    {
        // The isPlaying check lets callers call this on every menu entry without restarting the
        // track.
        if (music 
            && !_menuMusic.isPlaying
            )
        {
            _menuMusic.Play();
        }
    }

    public void BattleMusic()
    {
        if (music
            && !_battleMusic.isPlaying
            )
        {
            _battleMusic.Play();
        }
    }

    public void StopMenuMusic()
    {
        _menuMusic.Stop();
    }

    public void StopBattleMusic()
    {
        _battleMusic.Stop();
    }

    public void Gems(bool playWithDelay = true)
    {
        if (sound)
        {
            if (playWithDelay)
            {
                // AudioSource.Play takes its delay in samples at 44.1 kHz, so 44100 delays the
                // sound by one second.
                _gems.Play(44100);
            }
            else
            {
                _gems.Play();
            }
        }
    }

    public void Achievement()
    {
        if (sound)
        {
            _achievement.Play();
        }
    }

    public void Won()
    {
        if (sound)
        {
            _won.Play();
        }
    }

    public void Lost()
    {
        if (sound)
        {
            _lost.Play();
        }
    }

    public void Found()
    {
        if (sound)
        {
            _found.Play();
        }
    }

    public void HpBurn()
    {
        if (sound)
        {
            _hpBurn.Play();
        }
    }

    public void StartRound()
    {
        if (sound)
        {
            _startRound.Play();
        }
    }

    public void ClothOn()
    {
        if (sound)
        {
            _clothOn.Play();
        }
    }

    public void ClothOff()
    {
        if (sound)
        {
            _clothOff.Play();
        }
    }

    public void EnergyOut()
    {
        if (sound)
        {
            _energyOut.Play();
        }
    }

    public void EnergyRecharge()
    {
        if (sound)
        {
            _energyRecharge.Play();
        }
    }

    public void LevelUp()
    {
        if (sound)
        {
            _levelUp.Play();
        }
    }

    /// <summary>
    /// The clip is only assigned while sound is on; otherwise the source keeps its previous clip.
    /// </summary>
    public void UseFreeAudioSource(AudioClip clip)
    {
        if (sound)
        {
            _freeAudioSource.clip = clip;
            _freeAudioSource.Play();
        }
    }
}
