// Stand-in for the widget library's input widgets (Gui.Widgets.Input, Gui.Widgets.Events): gesture and hover
// holders, and a text field that edits its controller from the keys the window routes to it.
using Gui.Widgets.Events;
using Gui.Widgets.Framework;
using Vintagestory.API.Client;

namespace Gui.Widgets.Events
{
    public class KeyboardEvent(int keyCode, bool alt)
    {
        public int KeyCode { get; } = keyCode;
        public bool Alt { get; } = alt;
        public bool Handled { get; set; }
    }

    public class PointerEvent;
}

namespace Gui.Widgets.Input
{
    /// <summary>A widget that reacts to the pointer entering and leaving it.</summary>
    public interface IHoverTarget
    {
        Action<PointerEvent>? OnEnter { get; }
        Action<PointerEvent>? OnExit { get; }
    }

    /// <summary>onMouseEnter/onMouseLeave are other names for onPointerEnter/onPointerExit.</summary>
    public class GestureDetector(
        Widget? child = null, Action<PointerEvent>? onTap = null,
        Action<PointerEvent>? onMouseEnter = null, Action<PointerEvent>? onMouseLeave = null,
        Action<PointerEvent>? onPointerEnter = null, Action<PointerEvent>? onPointerExit = null)
        : SingleChildWidget(child), IHoverTarget
    {
        public Action<PointerEvent>? OnTap { get; } = onTap;
        public Action<PointerEvent>? OnEnter { get; } = onPointerEnter ?? onMouseEnter;
        public Action<PointerEvent>? OnExit { get; } = onPointerExit ?? onMouseLeave;
    }

    public class MouseRegion(Widget? child = null, Action<PointerEvent>? onEnter = null, Action<PointerEvent>? onExit = null)
        : SingleChildWidget(child), IHoverTarget
    {
        public Action<PointerEvent>? OnEnter { get; } = onEnter;
        public Action<PointerEvent>? OnExit { get; } = onExit;
    }

    public readonly record struct TextSelection(int BaseOffset, int ExtentOffset)
    {
        public static TextSelection Collapsed(int offset) => new(offset, offset);
    }

    /// <summary>The text of a field and its caret. Every change of Text notifies the listeners.</summary>
    public class TextEditingController(string text = "") : ChangeNotifier
    {
        private string _text = text;

        public TextSelection Selection { get; set; } = TextSelection.Collapsed(text.Length);

        /// <summary>Setting a new text puts the caret at its end.</summary>
        public string Text
        {
            get => _text;
            set
            {
                if (value != _text) SetValue(value, TextSelection.Collapsed(value.Length));
            }
        }

        /// <summary>Sets the text and the caret together, then notifies when the text changed.</summary>
        internal void SetValue(string text, TextSelection selection)
        {
            var changed = text != _text;
            _text = text;
            Selection = selection;
            if (changed) NotifyListeners();
        }

        public void Clear() => Text = "";
    }

    public class FocusNode
    {
        public bool HasFocus => Gui.FocusManager.PrimaryFocus == this;
        public void RequestFocus() => Gui.FocusManager.PrimaryFocus = this;

        public void Dispose()
        {
            if (HasFocus) Gui.FocusManager.PrimaryFocus = null;
        }
    }

    /// <summary>
    /// Calls onChanged with the new text on every change of its controller's text, typed or set by code.
    /// </summary>
    public class TextField(
        TextEditingController controller, FocusNode focusNode, Action<string>? onSubmitted = null,
        Action<string>? onChanged = null, Action<KeyboardEvent>? onKeyDown = null, TextFieldStyle? style = null) : Widget
    {
        public TextEditingController Controller { get; } = controller;
        public FocusNode FocusNode { get; } = focusNode;
        public Action<string>? OnSubmitted { get; } = onSubmitted;
        public Action<string>? OnChanged { get; } = onChanged;
        public Action<KeyboardEvent>? OnKeyDown { get; } = onKeyDown;

        protected internal override ChangeNotifier? Listenable => Controller;
        protected internal override void OnListenableChanged(Element element) => OnChanged?.Invoke(Controller.Text);

        /// <summary>A key pressed in the field: onKeyDown first, then Enter submits and Backspace deletes.</summary>
        public bool KeyDown(int keyCode, bool alt)
        {
            var e = new KeyboardEvent(keyCode, alt);
            OnKeyDown?.Invoke(e);
            if (e.Handled) return true;
            if (keyCode == (int)GlKeys.Enter)
            {
                OnSubmitted?.Invoke(Controller.Text);
                return true;
            }
            if (keyCode != (int)GlKeys.BackSpace) return false;
            var caret = Math.Clamp(Controller.Selection.ExtentOffset, 0, Controller.Text.Length);
            if (caret > 0) Controller.SetValue(Controller.Text.Remove(caret - 1, 1), TextSelection.Collapsed(caret - 1));
            return true;
        }

        /// <summary>A character typed into the field goes in at the caret.</summary>
        public void KeyPress(char c)
        {
            var caret = Math.Clamp(Controller.Selection.ExtentOffset, 0, Controller.Text.Length);
            Controller.SetValue(Controller.Text.Insert(caret, c.ToString()), TextSelection.Collapsed(caret + 1));
        }
    }
}
