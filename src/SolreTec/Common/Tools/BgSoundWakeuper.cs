/*
 * Restarts a background audio source that has gone silent after its object is re-enabled. It
 * checks the source after waits of 0.1, 3 and 7 seconds along a timed path.
 */
using UnityEngine;
using org.ElvoMex.Core;
using Path = org.ElvoMex.Core.Path.CPath;

namespace SolreTec.Common.Tools
{
    public class BgSoundWakeuper : MonoBehaviourTool
    {
        [SerializeField] private AudioSource _bgAudioSource;
        
        public BgSoundWakeuper()
        {
            AddEnable(EnableThis);
        }
        
        private void EnableThis()
        {
            // гарантируем включение при включении обратно без потери фокуса
            Path = Path.Create()
                .Wait(0.1f)
                .Action(SoundWakeup)
                .Wait(3)
                .Action(SoundWakeup)
                .Wait(7)
                .Action(SoundWakeup);
        }
        
        private void SoundWakeup()
        {
            // Mute is never changed, so a muted source stays silent and one already playing is not
            // restarted.
            if (!_bgAudioSource.mute 
                && !_bgAudioSource.isPlaying)
            {
                _bgAudioSource.PlayDelayed(0.1f);
            }
        }
    }
}
