using CommunityToolkit.Mvvm.Messaging.Messages;

namespace OOFindReplace.Desktop.Messages
{
    /// <summary>
    /// A message that is sent when the count of image changes changes.
    /// </summary>
    public class ImageChangesCountChangedMessage : ValueChangedMessage<int>
    {
        /// <summary>
        /// The base class stores the count; receivers read it from Value.
        /// </summary>
        public ImageChangesCountChangedMessage(int value) : base(value)
        {
        }
    }
}
