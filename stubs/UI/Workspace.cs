// Stand-in for the host's workspace: its views by name, the views registered per layout and the
// active view; showing a layout sizes and shows its view's control.
using System.Collections.Generic;
using Melmedex.UI.Toolkit.Drawing;
using Melmedex.UI.Toolkit.WindowManager;
using Melmedex.UI.Views;

namespace Melmedex.UI.Workspaces
{
    public class Workspace
    {
        private readonly Dictionary<string, View> _views = new Dictionary<string, View>();
        private readonly Dictionary<string, (View View, Size Size)> _layouts = new Dictionary<string, (View, Size)>();
        private readonly View _schematic = new View("ProjectSchematic");

        internal Workspace(string name)
        {
            Name = name;
            _views[_schematic.Name] = _schematic;
            var tabs = new TabContextView();
            _views[tabs.Name] = tabs;
            ActiveView = _schematic;
        }

        public string Name { get; }

        public View ActiveView { get; private set; }

        public PanesBuilder PanesBuilder { get; } = new PanesBuilder();

        public View GetView(string name) => _views.TryGetValue(name, out var view) ? view : null;

        // The host shows a view registered in a layout at once, at its registered size.
        public void RegisterCustomerView(string layoutName, View view, Point origin, Size size, bool flag)
        {
            _views[view.Name] = view;
            _layouts[layoutName] = (view, size);
            ShowLayout(layoutName);
        }

        // paneName is not used by this stand-in.
        public static void ActivateLayout(string layoutName, string paneName)
        {
            UIManager.Instance.GetActiveWorkspace()?.ShowLayout(layoutName);
        }

        // Host action: hides a view's control; a hidden active view gives way to the project schematic.
        public void HideView(string name)
        {
            var view = GetView(name);
            if (view == null)
            {
                return;
            }
            view.Control?.SetVisible(false);
            if (ActiveView == view)
            {
                ActiveView = _schematic;
            }
        }

        // Host action: the host's layout gives a view's control a new size.
        public void ResizeView(string name, int width, int height)
        {
            GetView(name)?.Control?.SetSize(width, height);
        }

        private void ShowLayout(string layoutName)
        {
            if (!_layouts.TryGetValue(layoutName, out var entry))
            {
                return;
            }
            ActiveView = entry.View;
            entry.View.Control?.SetSize(entry.Size.Width, entry.Size.Height);
            entry.View.Control?.SetVisible(true);
        }

        internal void DisposeViews()
        {
            foreach (var view in _views.Values)
            {
                view.Dispose();
            }
            _views.Clear();
        }
    }

    public class PanesBuilder
    {
        public Pane CreateCustomerPane(Workspace workspace, string name) => new Pane(name);

        public Layout CreateNewLayout(string name, Pane pane) => new Layout(name, pane);
    }
}
