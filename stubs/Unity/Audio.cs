// Stand-in for the Unity engine: AudioSource (clip and playing state), AudioClip (real samples),
// AudioMixer (exposed float parameters) and Microphone. The microphone is a device: this one
// records from the 16-bit PCM WAV file named by the environment variable MICROPHONE_WAV, taken to
// the asked rate, and after its end low noise, for as long as game time runs between Start and End.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal const int AssetFrequency = 8000;
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };

        private float[] Data => data ??= new float[samples * channels];

        public bool GetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(Data, offsetSamples * channels, buffer, 0, Math.Min(buffer.Length, Data.Length - offsetSamples * channels));
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(buffer, 0, Data, offsetSamples * channels, Math.Min(buffer.Length, Data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startedAt;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;

        public bool isPlaying => playing && clip != null && (loop || Time.time - startedAt < clip.length / Math.Max(pitch, 0.01f));

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
        }

        public void Stop() => playing = false;

        /// <summary>Plays the clip once over whatever plays; nothing of it stays on the source.</summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class Microphone
    {
        private static AudioClip recording;
        private static float startedAt;
        private static int written;
        private static float[] source;
        private static readonly System.Random noise = new System.Random(7);

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            startedAt = Time.time;
            written = 0;
            source = ReadWav(Environment.GetEnvironmentVariable("MICROPHONE_WAV"), frequency);
            return recording;
        }

        /// <summary>
        /// Samples reach the clip only when this is called, so GetData on the recording sees zeros
        /// past the last position asked for; Unity's microphone fills the clip continuously.
        /// </summary>
        public static int GetPosition(string deviceName)
        {
            if (recording == null) return 0;
            // The position stops at the clip's end even when Start was given loop = true; Unity
            // wraps it back to zero and keeps overwriting the clip.
            int position = Math.Min(recording.samples, (int)((Time.time - startedAt) * recording.frequency));
            if (position > written)
            {
                var chunk = new float[position - written];
                for (int i = 0; i < chunk.Length; i++)
                {
                    int index = written + i;
                    float sample = index < source.Length ? source[index] : 0f;
                    chunk[i] = sample != 0f ? sample : (float)(noise.NextDouble() * 0.002 + 0.0005) * (i % 2 == 0 ? 1 : -1);
                }
                recording.SetData(chunk, written);
                written = position;
            }
            return position;
        }

        public static void End(string deviceName)
        {
            GetPosition(deviceName);
            recording = null;
        }

        private static float[] ReadWav(string path, int frequency)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return new float[0];
            byte[] bytes = File.ReadAllBytes(path);
            int channels = 1, rate = frequency, offset = 12;
            var mono = new List<float>();
            while (offset + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
                int size = BitConverter.ToInt32(bytes, offset + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(bytes, offset + 10);
                    rate = BitConverter.ToInt32(bytes, offset + 12);
                }
                else if (id == "data")
                {
                    int end = Math.Min(bytes.Length, offset + 8 + size);
                    for (int i = offset + 8; i + 2 * channels <= end; i += 2 * channels)
                    {
                        float sum = 0f;
                        for (int c = 0; c < channels; c++) sum += BitConverter.ToInt16(bytes, i + 2 * c) / 32768f;
                        mono.Add(sum / channels);
                    }
                }
                offset += 8 + size + (size & 1);
            }
            var resampled = new float[(int)((long)mono.Count * frequency / rate)];
            for (int i = 0; i < resampled.Length; i++)
            {
                double at = (double)i * rate / frequency;
                int j = (int)at;
                float next = j + 1 < mono.Count ? mono[j + 1] : mono[j];
                resampled[i] = (float)(mono[j] + (next - mono[j]) * (at - j));
            }
            return resampled;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [SerializeField] private List<string> exposedParameters = new List<string>();
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            if (!exposedParameters.Contains(name)) return false;
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            // A parameter that is exposed but never set gives 0 and true here, whereas Unity
            // returns the mixer's current value for it.
            return exposedParameters.Contains(name) && (values.TryGetValue(name, out value) || true);
        }
    }
}
