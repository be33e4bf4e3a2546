/*
 * Carries the current position and a proposed new one, both fixed at construction.
 */
namespace JalteTo.Mobile.Controls
{
    using System;

    public class PositionChangingEventArgs : EventArgs
    {
        public PositionChangingEventArgs(int position, int newPosition)
        {
            Position = position;
            NewPosition = newPosition;
        }

        public int Position { get; }

        public int NewPosition { get; }

        /// <summary>
        /// The only writable member, so handlers can set it on the shared args.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
