namespace JalteTo.Mobile.Controls
{
    /// <summary>
    /// Position of the CustomDrawerView drawer: closed, half open, fully open
    /// </summary>
    public enum MainDrawerPosition
    {
        AtZero = 0,
        AtHalf = 1,
        AtFull = 2
    }
}
