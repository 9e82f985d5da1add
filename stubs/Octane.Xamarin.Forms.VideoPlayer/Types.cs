// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package (not served): the event arguments and
// constants that the app's player page reads.
using System;
using Octane.Xamarin.Forms.VideoPlayer.Constants;

namespace Octane.Xamarin.Forms.VideoPlayer.Constants
{
    public enum PlayerState
    {
        Idle,
        Initialized,
        Prepared,
        Playing,
        Paused,
        Completed,
        Error
    }

    public enum FillMode
    {
        Resize,
        ResizeAspect,
        ResizeAspectFill
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Events
{
    public class VideoPlayerEventArgs : EventArgs
    {
    }

    public class VideoPlayerStateChangedEventArgs : VideoPlayerEventArgs
    {
        public VideoPlayerStateChangedEventArgs(PlayerState previousState, PlayerState currentState)
        {
            PreviousState = previousState;
            CurrentState = currentState;
        }

        public PlayerState PreviousState { get; }
        public PlayerState CurrentState { get; }
    }
}
