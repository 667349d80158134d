// Stand-in for Unity Gaming Services (Core and User Reporting), the Input System's PlayerInput and
// the OggVorbis plug-in. UserReportingService writes each sent report (summary, description,
// metadata and attachments) into a folder UserReports/ beside the game logs. No Ogg Vorbis encoder
// is served, so GetOggVorbis returns the clip as WAV bytes (RIFF, 16-bit PCM) instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        /// <summary>
        /// Completes at once and initializes nothing; the real call sets up the registered services
        /// asynchronously and can fail.
        /// </summary>
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.UserReporting
{
    public interface IUserReporting
    {
        void AddAttachmentToReport(string title, string fileName, byte[] data, string mediaType);
        void CreateNewUserReport(Action callback);
        void SetReportSummary(string summary);
        void SetReportDescription(string description);
        void AddMetadata(string name, string value);
        void SendUserReport(Action<float> progressUpdate, Action<bool> result);
    }

    public static class UserReportingService
    {
        public static IUserReporting Instance { get; } = new FolderReporting();

        private sealed class FolderReporting : IUserReporting
        {
            private readonly List<(string title, string fileName, byte[] data, string mediaType)> attachments = new List<(string, string, byte[], string)>();
            private readonly Dictionary<string, string> metadata = new Dictionary<string, string>();
            private string summary, description;

            public void AddAttachmentToReport(string title, string fileName, byte[] data, string mediaType) => attachments.Add((title, fileName, data, mediaType));

            public void CreateNewUserReport(Action callback)
            {
                metadata.Clear();
                summary = description = null;
                callback?.Invoke();
            }

            public void SetReportSummary(string summary) => this.summary = summary;
            public void SetReportDescription(string description) => this.description = description;
            public void AddMetadata(string name, string value) => metadata[name] = value;

            /// <summary>
            /// Runs synchronously and calls progressUpdate once, with 1, before result. The real
            /// service uploads the report asynchronously and reports progress as it goes.
            /// </summary>
            public void SendUserReport(Action<float> progressUpdate, Action<bool> result)
            {
                bool success;
                try
                {
                    string folder = Path.Combine(Path.GetDirectoryName(Application.dataPath), "UserReports", $"Report_{DateTime.Now:yyyyMMdd_HHmmss_fff}");
                    Directory.CreateDirectory(folder);
                    var names = new List<string>();
                    foreach (var a in attachments)
                    {
                        File.WriteAllBytes(Path.Combine(folder, a.fileName), a.data);
                        names.Add(a.fileName);
                    }
                    var report = new { summary, description, metadata, attachments = names };
                    File.WriteAllText(Path.Combine(folder, "report.json"), JsonConvert.SerializeObject(report, Formatting.Indented));
                    progressUpdate?.Invoke(1f);
                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                }
                attachments.Clear();
                result?.Invoke(success);
            }
        }
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>Sends each fired action to its GameObject as the message On&lt;Action&gt;(InputValue).</summary>
    public class PlayerInput : MonoBehaviour { }

    /// <summary>
    /// Carries no value in this stub, while Unity's InputValue offers Get&lt;T&gt;() and isPressed
    /// for reading the action.
    /// </summary>
    public class InputValue { }
}

namespace OggVorbis
{
    public static class VorbisPlugin
    {
        /// <summary>
        /// quality and samplesToRead are ignored here, and the whole clip is written in one pass.
        /// </summary>
        public static byte[] GetOggVorbis(AudioClip audioClip, float quality, int samplesToRead)
        {
            var samples = new float[audioClip.samples * audioClip.channels];
            audioClip.GetData(samples, 0);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                int dataBytes = samples.Length * 2;
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataBytes);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)audioClip.channels);
                writer.Write(audioClip.frequency);
                writer.Write(audioClip.frequency * audioClip.channels * 2);
                writer.Write((short)(audioClip.channels * 2));
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(dataBytes);
                foreach (float s in samples) writer.Write((short)(Mathf.Clamp(s, -1f, 1f) * 32767f));
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
