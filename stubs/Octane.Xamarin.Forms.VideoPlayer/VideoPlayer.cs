// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package (not served; the native player is a
// device part): Play() reports the state changes and ticks TimeElapsed; the phone calls End().
using System;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public class VideoSource
    {
        public string Uri { get; set; }

        public static VideoSource FromUri(string uri)
        {
            return new VideoSource { Uri = uri };
        }

        public override string ToString()
        {
            return Uri;
        }
    }

    public class VideoPlayer : global::Xamarin.Forms.View
    {
        int run;

        public bool AutoPlay { get; set; }
        public bool DisplayControls { get; set; }
        public FillMode FillMode { get; set; }
        public VideoSource Source { get; set; }
        public int TimeElapsedInterval { get; set; } = 1;
        public PlayerState State { get; private set; }

        public event EventHandler<VideoPlayerEventArgs> Playing;
        public event EventHandler<VideoPlayerEventArgs> Completed;
        public event EventHandler<VideoPlayerEventArgs> TimeElapsed;
        public event EventHandler<VideoPlayerStateChangedEventArgs> PlayerStateChanged;

        public void Play()
        {
            var current = ++run;
            SetState(PlayerState.Initialized);
            SetState(PlayerState.Playing);
            Playing?.Invoke(this, new VideoPlayerEventArgs());
            Tick(current);
        }

        // The phone's "the video reaches its end".
        public void End()
        {
            run++;
            SetState(PlayerState.Completed);
            Completed?.Invoke(this, new VideoPlayerEventArgs());
        }

        // One timer per tick, so a changed TimeElapsedInterval takes effect from the next tick.
        void Tick(int current)
        {
            global::Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(TimeElapsedInterval), () =>
            {
                if (current == run && State == PlayerState.Playing)
                {
                    TimeElapsed?.Invoke(this, new VideoPlayerEventArgs());
                    Tick(current);
                }
                return false;
            });
        }

        void SetState(PlayerState state)
        {
            var previous = State;
            State = state;
            PlayerStateChanged?.Invoke(this, new VideoPlayerStateChangedEventArgs(previous, state));
        }
    }
}
