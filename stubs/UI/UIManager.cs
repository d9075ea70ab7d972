// Stand-in for the host's UI manager: the one active workspace and the workspace events it
// publishes through the framework's event manager.
using Melmedex.Core.Events;
using Melmedex.UI.Workspaces;

namespace Melmedex.UI
{
    public class UIManager
    {
        private Workspace _active;

        private UIManager()
        {
        }

        public static UIManager Instance { get; } = new UIManager();

        public EventManager EventManager => EventManager.FrameworkInstance;

        public Workspace GetActiveWorkspace() => _active;

        // Host action: opens a workspace, makes it active and publishes WorkspaceCreated.
        public Workspace OpenWorkspace(string name)
        {
            _active = new Workspace(name);
            Publish("WorkspaceCreated");
            return _active;
        }

        // Host action: publishes WorkspaceAboutToClose, then disposes the views and drops the workspace.
        public void CloseWorkspace()
        {
            if (_active == null)
            {
                return;
            }
            Publish("WorkspaceAboutToClose");
            _active.DisposeViews();
            _active = null;
        }

        private void Publish(string name)
        {
            var e = new StandardEvent(name, "Workspace", "UI");
            e.AddData("Workspace", _active);
            EventManager.PublishAndWait(e);
        }
    }
}
