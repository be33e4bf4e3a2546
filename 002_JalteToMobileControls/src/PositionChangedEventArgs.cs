/*
 * Carries an integer position and the one it replaced; both are set once in the constructor and
 * read-only.
 */
namespace JalteTo.Mobile.Controls
{
    using System;

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int position, int previousPosition)
        {
            Position = position;
            PreviousPosition = previousPosition;
        }

        public int Position { get; }

        public int PreviousPosition { get; }
    }
}
