/*
 * Describes one spoken line with the speaker's character ID, subtitle, sound source string,
 * duration, animation names, starting frame, command string and timing values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace DialoguePipeline
{
    public class SpeechLine
    {
        /// <summary>
        /// Excluded from content serialization, so after loading it starts at zero.
        /// </summary>
        [ContentSerializerIgnore]
        public float Amount = 0;

        public string SpeechLineID { get; set; }

        public Int32 CharacterID { get; set; }

        public String Subtitle { get; set; }
        public String SoundSource { get; set; }
        /// <summary>
        /// Sound is not serialized and remains null until code assigns a SoundEffect; SoundSource
        /// is the field that gets stored.
        /// </summary>
        [ContentSerializerIgnore]
        public SoundEffect Sound { get; set; }
        public TimeSpan Duration { get; set; }

        public String Animation { get; set; }

        public String Command { get; set; }

        public Int32 StartingFrame { get; set; }

        public String Animation2 { get; set; }

        public double TransitionTime { get; set; }
        public double PrintOutSpeed { get; set; }

        public override string ToString()
        {
            return SpeechLineID + ":" + Subtitle;
        }

        public SpeechLine()
        {
            Duration = new TimeSpan();
        }
    }
}
