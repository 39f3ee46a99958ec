/*
 * Carries a chosen color through the toolkit messenger, with a token that lets receivers tell
 * which sender published it.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Maui.Graphics;


namespace OOFindReplace.Desktop.Messages;
public class ColorSelectedMessage : ValueChangedMessage<Color>
{
    public object SenderToken { get; }

    public ColorSelectedMessage(object senderToken, Color value) : base(value)
    {
        SenderToken = senderToken;
    }
}
