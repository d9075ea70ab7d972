// Stand-in for the simulation services' core helpers: container locks, the ASim data container,
// binding data references, command backups, configuration and part-manager wrappers.
using System;
using System.Collections.Generic;
using System.IO;
using Melmedex.Common.Interop.DSPartMgr;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Study.Core.PartManagement.Contracts;
using Melmedex.Study.Services.Controls.Modeling;

namespace Melmedex.Study.Core
{
    public static class ContainerLockHelper
    {
        // Container locks are reentrant, so one already held by the current context is just nested.
        public static IDisposable TakeReadLockIfNecessary(DataContainerReference container)
        {
            return CurrentContext.AsQueryContext.ContainerReadLock(container);
        }

        public static IDisposable TakeWriteLockIfNecessary(DataContainerReference container)
        {
            return CurrentContext.AsWriteContext.ContainerWriteLock(container);
        }
    }

    public static class DataContainerHelper
    {
        // Key (and name) of the container that holds the tasks and their anchors.
        internal const string ASimKey = "ASim";

        // The project's ASim container, null when the project has none.
        public static DataContainer GetASimDataContainer()
        {
            return CurrentContext.AsQueryContext.Project.FindContainer(ASimKey);
        }
    }
}

namespace Melmedex.Study.Core.ExtensionMethods
{
    public static class DataReferenceExtensions
    {
        // False when the reference is null, names no object, or an object of another type.
        public static bool TryBind<T>(this DataReference reference, out T value) where T : class
        {
            value = reference == null ? null : CurrentContext.AsQueryContext.Project.Resolve(reference) as T;
            return value != null;
        }

        public static T Bind<T>(this DataReference reference) where T : class
        {
            if (!reference.TryBind(out T value))
            {
                throw new InvalidOperationException($"{reference} is not a {typeof(T).Name}.");
            }
            return value;
        }
    }
}

namespace Melmedex.Study.Core.Helpers
{
    // Base of the add-in's commands: before a command's work is published, each file it says it
    // will modify is copied next to itself as "<file>.bak", unless the command handles that itself.
    public abstract class BackupHelperBase
    {
        public virtual bool HandledBackup()
        {
            return false;
        }

        public virtual IEnumerable<string> GetFilesThatAreGoingToBeModified()
        {
            return Array.Empty<string>();
        }

        protected void Backup(IFullContext context)
        {
            if (HandledBackup())
            {
                return;
            }
            foreach (string file in GetFilesThatAreGoingToBeModified())
            {
                if (File.Exists(file))
                {
                    File.Copy(file, ModelingFileHelper.BackupPath(file), true);
                }
            }
        }
    }
}

namespace Melmedex.Study.Core.CfgMgmt.Contracts
{
    public interface IProvideShareableConfiguration
    {
        object Configuration { get; }
    }
}

namespace Melmedex.Study.Core.PartManagement.Contracts
{
    public interface IPartManager
    {
    }
}

namespace Melmedex.Study.Core.PartManagement.Logic
{
    public static class PmPartMgrWrapperFactory
    {
        public static IPartManager CreateInstance(IPmPartMgr partManager)
        {
            return new PartManagerWrapper(partManager);
        }
    }

    // The editor's part manager seen through the services' interface; prints as the wrapped one.
    public class PartManagerWrapper : IPartManager
    {
        internal PartManagerWrapper(IPmPartMgr partManager)
        {
            PartManager = partManager;
        }

        public IPmPartMgr PartManager { get; }

        public override string ToString()
        {
            return PartManager?.ToString() ?? "";
        }
    }
}
