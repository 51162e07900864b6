using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GuiControls
{
    /// <summary>
    /// Keeps the named top-level GuiControls of a battle (Gamemode.GuiManager) and renders the
    /// shown ones every battle frame into the given window. Its own namespace keeps it apart from
    /// BelroTo.Sdk.Gui.GuiManager; the files that mean this one alias it.
    /// </summary>
    internal class GuiManager
    {
        private readonly Dictionary<string, GuiControl> _controls = new Dictionary<string, GuiControl>();

        /// <summary>
        /// Shown controls by name, and whether each one needs the mouse.
        /// </summary>
        private readonly Dictionary<string, bool> _shown = new Dictionary<string, bool>();

        private readonly Dictionary<KeyCode, Action> _hotkeys = new Dictionary<KeyCode, Action>();
        private readonly AbstractGuiRenderer _topLevelRenderer;

        public Window Renderer { get; }

        /// <summary>
        /// The button the mouse went down on, so it gets the click when the mouse goes up.
        /// </summary>
        public GuiButton ButtonMouseDown;

        public GuiManager(Window renderer)
        {
            Renderer = renderer;
            _topLevelRenderer = new GuiTopLevelRenderer(this);
            BattleEvent.BattleFrameStarted(Update, true);
        }

        public void AddControl(string name, GuiControl control)
        {
            control.Owner = _topLevelRenderer;
            _controls[name] = control;
        }

        public GuiControl GetControl(string name)
        {
            _controls.TryGetValue(name, out var control);
            return control;
        }

        public T GetControl<T>(string name) where T : GuiControl
        {
            return GetControl(name) as T;
        }

        /// <summary>
        /// show: the control takes mouse input, so the window shows the mouse while it is
        /// shown.
        /// </summary>
        public void ShowControl(string name, bool show = true)
        {
            var control = GetControl(name);
            if (control == null)
                return;

            control.Visible = true;
            _shown[name] = show;
            UpdateMouse();
        }

        public void HideControl(string name)
        {
            var control = GetControl(name);
            if (control == null)
                return;

            control.Hide();
            _shown.Remove(name);
            UpdateMouse();
        }

        public bool IsControlShown(string name)
        {
            return _shown.ContainsKey(name);
        }

        public void RefreshControl(string name)
        {
            GetControl(name)?.Refresh();
        }

        public void RemoveControl(string name)
        {
            HideControl(name);
            if (_controls.TryGetValue(name, out var control))
            {
                control.OnClose();
                _controls.Remove(name);
            }
        }

        public void AddWidget(Widget widget)
        {
            _topLevelRenderer.AddWidget(widget);
        }

        public void RemoveWidget(Widget widget)
        {
            _topLevelRenderer.RemoveWidget(widget);
        }

        public void RegisterHotkey(KeyCode key, Action action)
        {
            _hotkeys[key] = action;
        }

        public void RemoveHotkey(KeyCode key)
        {
            _hotkeys.Remove(key);
        }

        /// <summary>
        /// Hides and forgets every control and hotkey, at the end of a battle.
        /// </summary>
        public void ResetManager()
        {
            foreach (var name in _controls.Keys.ToList())
            {
                RemoveControl(name);
            }
            _hotkeys.Clear();
            ButtonMouseDown = null;
            BattleEvent.BattleFrameStarted(Update, false);
        }

        private void UpdateMouse()
        {
            Renderer.MouseEnabled = _shown.Values.Any(mouse => mouse);
        }

        private void Update(float time)
        {
            foreach (var name in _shown.Keys.ToList())
            {
                if (_controls.TryGetValue(name, out var control))
                    control.Render();
            }

            foreach (var hotkey in _hotkeys.ToList())
            {
                if (Input.KeyClicked(hotkey.Key))
                    hotkey.Value();
            }
        }
    }
}
