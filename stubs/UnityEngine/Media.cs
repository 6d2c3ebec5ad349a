// Stand-in for the Unity engine: sound, particles, sprites, UI images and TextMeshPro text. Not
// Unity's code; a sound is a speaker that logs its name, text is measured as monospace.
using System;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public bool mute;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Engine.Output($"[Sound] play {name}{(loop ? " (loop)" : "")}{(mute ? " (muted)" : "")}");
        }

        public void PlayDelayed(float delay) => Play();

        public void Stop()
        {
            if (isPlaying) Engine.Output($"[Sound] stop {name}");
            isPlaying = false;
        }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem _owner;

            internal MainModule(ParticleSystem owner)
            {
                _owner = owner;
            }

            public float simulationSpeed
            {
                get => _owner.SimulationSpeed;
                set => _owner.SimulationSpeed = value;
            }
        }

        internal float SimulationSpeed = 1;

        public MainModule main => new MainModule(this);
        public int playCount { get; private set; }

        public void Play() => playCount++;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : Behaviour
    {
        public string text = "";
        public float fontSize = 36;

        /// <summary>
        /// Monospace: each symbol is 0.6 of the font size wide, each line 1.2 of it high; a line
        /// longer than the width wraps.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height)
        {
            var symbol = fontSize * 0.6f;
            var length = text?.Length ?? 0;
            var lineWidth = length * symbol;
            var lines = width > 0 && lineWidth > width ? (int)Math.Ceiling(lineWidth / width) : 1;
            return new Vector2(lines > 1 ? width : lineWidth, lines * fontSize * 1.2f);
        }
    }
}
