namespace JalteTo.Mobile.Controls
{
    /// <summary>
    /// How a CustomViewCell asks for its value when tapped
    /// </summary>
    public enum CustomViewCellPromptType
    {
        Text,
        Date
    }
}
