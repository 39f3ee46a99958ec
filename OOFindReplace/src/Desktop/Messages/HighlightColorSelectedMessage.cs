/*
 * Same shape as ColorSelectedMessage but a separate type, so messenger recipients subscribe to
 * highlight picks independently; SenderToken identifies the publisher.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Maui.Graphics;


namespace OOFindReplace.Desktop.Messages;
public class HighlightColorSelectedMessage : ValueChangedMessage<Color>
{
    public object SenderToken { get; }

    public HighlightColorSelectedMessage(object senderToken, Color value) : base(value)
    {
        SenderToken = senderToken;
    }
}
