/*
 * Event arguments reporting how a request ended: a cancellation flag and an exception, if one
 * occurred.
 */
using System;

namespace Youtube.ChannelPlaylists
{
    public class RequestCompletedEventArgs : EventArgs
    {
        public bool Cancelled { get; set; }
        public Exception Error { get; set; }

        /// <summary>
        /// Both values are stored as given with no checks, so cancellation and an error can be set
        /// together.
        /// </summary>
        public RequestCompletedEventArgs(bool cancelled, Exception error)
        {
            Cancelled = cancelled;
            Error = error;
        }
    }
}
