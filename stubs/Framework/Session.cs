// Stand-in for the host's session (project, preferences, command registry, root context, journal)
// and for its add-in base class, which the session loads, unloads and persists as the host does.
using System;
using System.Collections.Generic;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Core.Addins;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Events;
using Melmedex.Core.Persistence;
using Melmedex.Core.Preference;
using Melmedex.Core.Units;

namespace Melmedex.Core
{
    public class Session
    {
        // Reentrant container locks: how many times each container is held.
        private readonly Dictionary<DataContainerReference, int> _locks = new Dictionary<DataContainerReference, int>();
        private bool _projectInitialized;

        private Session()
        {
            Project = new Project();
            PreferenceManager = new PreferenceManager();
            CommandManager = new CommandManager(this);
            RootContext = new SessionContext(this);
        }

        public static Session Current { get; private set; }

        public Project Project { get; private set; }
        public PreferenceManager PreferenceManager { get; }
        public CommandManager CommandManager { get; }
        public IFullContext RootContext { get; }
        public IReadOnlyList<string> Journal => CommandManager.Journal;
        internal PersistableAddinBase Addin { get; private set; }

        public static Session Start()
        {
            Current = new Session();
            return Current;
        }

        // As the host does (not journaled); the project initialisation commands follow the GUI load.
        public void LoadAddin(PersistableAddinBase addin)
        {
            Addin = addin;
            using (RootContext.DisableRecording())
            {
                addin.Load(new AddinLoadContext(CommandManager));
            }
        }

        // Runs the registered project initialisation commands, once per new project (an opened
        // project was initialised when it was made); the host's own doing, so not journaled.
        public void InitializeProject()
        {
            if (_projectInitialized)
            {
                return;
            }
            _projectInitialized = true;
            using (RootContext.DisableRecording())
            {
                foreach (var name in Project.InitializationCommands)
                {
                    RootContext.InvokeAsync(name, new ArgumentDictionary()).Wait();
                }
            }
        }

        // The add-in's subscriptions end with it.
        public void UnloadAddin()
        {
            Addin.Unload(new AddinUnloadContext(CommandManager));
            Addin = null;
            EventManager.FrameworkInstance.UnsubscribeAll();
        }

        public void SaveProject(string path)
        {
            Publish("ProjectAboutToSave", path);
            Project.SaveTo(path);
        }

        // The host's open is one command: what the add-in runs around it is not journaled.
        public void OpenProject(string path)
        {
            using (RootContext.DisableRecording())
            {
                Publish("ProjectAboutToReplace", path);
                Project = Project.OpenFrom(path, this);
                _projectInitialized = true;
                Publish("ProjectReplaced", path);
            }
        }

        public void SetUnitSystem(string name)
        {
            UnitsManager.SetUserUnitSystem(name);
            FrameworkEvents.Instance.RaiseProjectUnitSystemChanged(RootContext);
        }

        internal IDisposable Lock(DataContainerReference container)
        {
            _locks[container] = LockCount(container) + 1;
            return new Scope(() => _locks[container]--);
        }

        internal int LockCount(DataContainerReference container)
        {
            return _locks.TryGetValue(container, out var count) ? count : 0;
        }

        private void Publish(string name, string path)
        {
            var e = new StandardEvent(name, "Project", nameof(Session));
            e.AddData("FilePath", path);
            EventManager.FrameworkInstance.PublishAndWait(e);
        }
    }
}

namespace Melmedex.Core.Addins
{
    public class AddinLoadContext
    {
        internal AddinLoadContext(CommandManager commandManager)
        {
            CommandManager = commandManager;
        }

        public CommandManager CommandManager { get; }
    }

    public class AddinUnloadContext
    {
        internal AddinUnloadContext(CommandManager commandManager)
        {
            CommandManager = commandManager;
        }

        public CommandManager CommandManager { get; }
    }

    // What the host calls on an add-in that keeps data with the project.
    public abstract class PersistableAddinBase
    {
        public virtual void Load(AddinLoadContext context)
        {
        }

        public virtual void Load(IStorageObjectReader storage, PersistenceContext context, PersistenceScope scope)
        {
        }

        public virtual void Unload(AddinUnloadContext context)
        {
        }

        public virtual void Clear(PersistenceContext context, PersistenceScope scope)
        {
        }

        public virtual IDataContainer CreateContainer(string typeToCreate)
        {
            return new DataObjectContainer(typeToCreate);
        }

        public virtual void OnContainerLoad(IDataContainer container, DataContainerReference reference, PersistenceContext context)
        {
        }

        public virtual void Save(IStorageObjectWriter storage, PersistenceContext context, PersistenceScope scope)
        {
        }

        public virtual PersistenceScope GetContainerPersistenceScope(string containerType)
        {
            return PersistenceScope.Project;
        }
    }
}

namespace Melmedex.Core.ProgressMonitoring
{
    public interface IProgressMonitor
    {
    }
}
