/*
 * Kinds of media, numbered from 1: Image is 1 through Document at 6.
 */
#region using


#endregion

namespace JalteTo.Mobile.Core.Models
{
    public enum SystemMediaType
    {
        #region Values

        Image = 1,
        Video,
        URL,
        Facebook_URL,
        YouTube_URL,
        Document

        #endregion
    }
}
