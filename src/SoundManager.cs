/*
 * Static audio helper over four AudioSource channels that Init adds to one GameObject, so Init
 * must run before any playback. Short effects go to channel 0, either at once through Play or
 * batched by name through PlaySfx and flushed by PlayQueue. PlaySound sets up a chosen channel
 * instead. The sfxOn switch is kept in PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager
{
    public static GameObject gameObject;
    public static AudioSource[] channels = new AudioSource[ TOTAL_CHANNELS ];
    public static bool[] reservedChannels = new bool[ TOTAL_CHANNELS ];
    public static Dictionary<string,SfxCall> queue;
    public static bool sfxOn;

    public const int TOTAL_CHANNELS = 4;
    public const float VOLUME_DEFAULT = 0.5f;

    public SoundManager()
    {
    }

    public static void Init( GameObject _gameObject )
    {
        sfxOn = PlayerPrefs.GetInt( "sfxOn", 1 ) == 1;

        gameObject = _gameObject;

        for( int n = 0; n < TOTAL_CHANNELS; n++ )
        {
            channels[ n ] = gameObject.AddComponent<AudioSource>();
        }

        queue = new Dictionary<string, SfxCall>();

        // Sets the global listener volume for all audio.
        AudioListener.volume = VOLUME_DEFAULT;
    }

    public static void ToggleSfxOn()
    {
        sfxOn = !sfxOn;
        PlayerPrefs.SetInt( "sfxOn", sfxOn ? 1 : 0 );
    }

    public static void Play( string name, float volume = 1 )
    {
        if( !sfxOn ) return;
        channels[ 0 ].PlayOneShot( Lib.audioLookup[ name ], volume );
    }

    public static void PlaySfx( string name, float volume = 1 )
    {
        if( !sfxOn ) return;
        // Keyed by name, so repeated requests before the next PlayQueue play once, at the latest
        // volume.
        queue[ name ] = new SfxCall( Lib.audioLookup[ name ], volume );
    }

    public static void PlayQueue()
    {
        // Plays every queued call on channel 0 and then empties the queue.
        foreach( SfxCall call in queue.Values )
        {
            channels[ 0 ].PlayOneShot( call.clip, call.volume );
        }

        queue.Clear();
    }

    public static void PlaySound( string name, int channel = 0, float volume = 1, float pitch = 1, bool loop = false )
    {
        if( !sfxOn ) return;

        AudioClip clip = Lib.audioLookup[ name ];

        if( clip != null )
        {
            // Replaces whatever the channel was playing, along with its volume, pitch and loop
            // settings.
            channels[ channel ].clip = clip;
            channels[ channel ].volume = volume;
            channels[ channel ].pitch = pitch;
            channels[ channel ].loop = loop;

            channels[ channel ].Play();
        }
    }
}

public class SfxCall
{
    public AudioClip clip;
    public float volume;

    public SfxCall( AudioClip clip, float volume )
    {
        this.clip = clip;
        this.volume = volume;
    }
}
