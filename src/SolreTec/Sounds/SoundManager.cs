/*
 * Listens for three sound events that carry a sound name. It plays the sound once, loops it or
 * stops it, after looking up the AudioSource in the list whose object name matches.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Sounds
{
    /// <summary>
    /// Plays, loops and stops the scene's sounds by name on the game's sound events; each sound is
    /// an AudioSource named as the sound.
    /// </summary>
    public class SoundManager : Binder
    {
        [SerializeField] private List<AudioSource> _sounds = new List<AudioSource>();

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<string>("OnSoundManagerPlay", Play);
            AutoBind<string>("OnSoundManagerLoop", Loop);
            AutoBind<string>("OnSoundManagerStop", Stop);
        }

        private void Play(string sound)
        {
            var source = Find(sound);
            if (source == null) return;
            // The loop flag is set on every call, so playing a sound once after looping it turns
            // the loop off.
            source.loop = false;
            source.Play();
        }

        private void Loop(string sound)
        {
            var source = Find(sound);
            if (source == null) return;
            source.loop = true;
            source.Play();
        }

        private void Stop(string sound)
        {
            Find(sound)?.Stop();
        }

        private AudioSource Find(string sound)
        {
            // Names must match exactly and the first match wins; an unknown name logs a warning
            // and the call does nothing.
            var source = _sounds.FirstOrDefault(s => s.name == sound);
            if (source == null) Log.Warn($"No sound {sound}");
            return source;
        }
    }
}
