/*
 * Keeps one background music source alive across scenes and matches its mute state to the global
 * MuteMusicFocus flag. The first instance to wake becomes the static instance and survives scene
 * loads, while later copies destroy their own object. On start it binds to
 * OnMuteMusicFocusChanged, applies the flag at once, then reapplies it three more times on a timed
 * path after waits of 1, 5 and 10 seconds. On destroy the kept instance unbinds.
 */
using UnityEngine;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Settings;
using Path = org.ElvoMex.Core.Path.CPath;

namespace SolreTec.Common.Tools
{
    public class BgSound : MonoBehaviourTool
    {
        [SerializeField] private AudioSource _bgAudioSource;
        private static BgSound _instance;

        public BgSound()
        {
            AddAwake(AwakeThis);
            AddStart(StartThis);
            AddDestroy(OnDestroyThis);
        }

        private void AwakeThis()
        {
            // Реализация Singleton
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void StartThis()
        {
            // Without an assigned source, nothing is bound or scheduled.
            if (_bgAudioSource != null)
            {
                GlobalModel.EventManager.Bind("OnMuteMusicFocusChanged", OnMuteMusicFocusChanged);
                
                OnMuteMusicFocusChanged();
            
                // гарантируем включение при потере фокуса 
                Path = Path.Create()
                    .Wait(1)
                    .Action(OnMuteMusicFocusChanged)
                    .Wait(5)
                    .Action(OnMuteMusicFocusChanged)
                    .Wait(10)
                    .Action(OnMuteMusicFocusChanged);
            }
        }

        private void OnMuteMusicFocusChanged()
        {
            bool isMuted = GlobalModel.GetBool("MuteMusicFocus");
            _bgAudioSource.mute = isMuted;
            // Playback starts only when the source is unmuted and silent, after a 0.1-second
            // delay. A muted source is left as it is.
            PlayWithDelay();
        }
        
        private void PlayWithDelay()
        {
            // Start playing delayed
            if (!_bgAudioSource.mute 
                && !_bgAudioSource.isPlaying)
            {
                _bgAudioSource.PlayDelayed(0.1f);
            }
        }

        private void OnDestroyThis()
        {
            // Only the kept instance clears the static field and unbinds, so a destroyed duplicate
            // does not reset the singleton.
            if (_instance == this)
            {
                _instance = null;
                GlobalModel.EventManager.UnBind("OnMuteMusicFocusChanged", OnMuteMusicFocusChanged);
            }
        }
    }
}
