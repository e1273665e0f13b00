// Stand-in for video playback: MonoGame's DesktopGL Video and VideoPlayer throw
// NotImplementedException. This Video is read from a placeholder asset that holds only the
// movie's duration and frame size; the player plays nothing, reports Playing until that duration
// has passed on its own clock or it is disposed, then Stopped, and its frame is blank.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        public TimeSpan Duration { get; internal set; }
        internal Texture2D Frame;
    }

    /// <summary>
    /// Reads the placeholder asset: duration in milliseconds, width and height of the blank frame.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            var video = new Video { Duration = TimeSpan.FromMilliseconds(input.ReadInt32()) };
            var device = ((IGraphicsDeviceService)input.ContentManager.ServiceProvider
                .GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            video.Frame = new Texture2D(device, input.ReadInt32(), input.ReadInt32());
            return video;
        }
    }

    public sealed class VideoPlayer : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();
        private Video video;

        public bool IsLooped { get; set; }

        public MediaState State
        {
            get
            {
                if (video == null || (!IsLooped && clock.Elapsed >= video.Duration))
                    return MediaState.Stopped;
                return MediaState.Playing;
            }
        }

        public void Play(Video _video)
        {
            video = _video;
            clock.Restart();
        }

        public void Dispose()
        {
            video = null;
            clock.Reset();
        }

        public Texture2D GetTexture()
        {
            return video.Frame;
        }
    }
}
