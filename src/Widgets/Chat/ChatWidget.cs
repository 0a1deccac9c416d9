/*
 * A stateful widget for the chat dialog. It carries the client API, the chat controller, the
 * command registry and a close callback into ChatWidgetState. It only stores these values, and
 * each CreateState call returns a new state object.
 */
using System;
using System.Numerics;
using Gui.Core.Layout;
using Gui.Rendering;
using Gui.Rendering.Text;
using Gui.Widgets.Basic;
using Gui.Widgets.Framework;
using Gui.Widgets.Input;
using Gui.Widgets.Layout;
using Gui.Widgets.Painting;
using ChatUI.Core;
using ChatUI.Widgets.Shared;
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace ChatUI.Widgets.Chat;

public class ChatWidget : StatefulWidget
{
    public ChatWidget(ICoreClientAPI capi, ChatController controller, CommandRegistry registry, Action onClose, Key? key = null) : base(key)
    {
        Controller = controller;
        Registry = registry;
        Capi = capi;
        OnClose = onClose;
    }

    public ChatController Controller { get; }
    public CommandRegistry Registry { get; }
    public ICoreClientAPI Capi { get; }
    /// <summary>
    /// Called to close the dialog. The widget itself never invokes it.
    /// </summary>
    public Action OnClose { get; }

    public override State CreateState() => new ChatWidgetState();
}
