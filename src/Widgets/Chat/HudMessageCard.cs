/*
 * One line of the chat overlay: the sender in its ChatColors colour (the primary colour for system
 * lines) and the VTML text, drawn at the opacity the overlay gives it while the line fades.
 */
using ChatUI.Core;
using Gui.Rendering;
using Gui.Widgets.Animations;
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using OpenTK.Mathematics;
using Vintagestory.API.Common;

namespace ChatUI.Widgets.Chat;

internal class HudMessageCard : StatelessWidget
{
    public HudMessageCard(ChatMessage message, float opacity, Key? key = null) : base(key)
    {
        Message = message;
        Opacity = opacity;
    }

    public ChatMessage Message { get; }
    public float Opacity { get; }

    public override Widget Build(BuildContext context)
    {
        var cs = Theme.Of(context).ColorScheme;
        var isSystem = Message.ChatType is EnumChatType.CommandSuccess or EnumChatType.CommandError
                                           or EnumChatType.Notification;
        return new Opacity(Opacity, child: new Container(
            style: new BoxStyle
            {
                Color = cs.Surface.WithAlpha(0.6f),
                CornerRadius = new Vector4(4)
            },
            child: new Padding(
                EdgeInsets.Symmetric(3, 8),
                new Row(spacing: 6, crossAxisAlignment: CrossAxisAlignment.Start, children:
                [
                    new Text(Message.Sender, new TextStyle
                    {
                        FontSize = 13,
                        Weight = FontWeight.Bold,
                        Color = isSystem ? cs.Primary : ChatColors.ForSender(Message.Sender)
                    }),
                    new Expanded(new VtmlText(Message.Message, new TextStyle { FontSize = 13, Color = cs.OnSurface }))
                ]))));
    }
}
