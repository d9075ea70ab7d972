// Stand-in for the host framework's project: containers under keys, properties of data objects
// read and written by reflection, per-container system directory names and the project's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Core.DataModel.DataObjects;

namespace Melmedex.Core.DataModel.ProjectSystem
{
    public partial class Project : IReadDataModel
    {
        private readonly List<DataObjectContainer> _containers = new List<DataObjectContainer>();
        private readonly Dictionary<DataContainerReference, string> _systemDirectoryNames = new Dictionary<DataContainerReference, string>();
        private readonly List<string> _initializationCommands = new List<string>();

        internal Project()
        {
            FileManager = new FileManager();
        }

        public FileManager FileManager { get; }

        public IEnumerable<DataObjectContainer> Containers => _containers;

        internal IReadOnlyList<string> InitializationCommands => _initializationCommands;

        public DataContainerReference AddContainer(DataObjectContainer container, string name, string key)
        {
            container.ContainerReference = new DataContainerReference(key, name);
            _containers.Add(container);
            return container.ContainerReference;
        }

        internal DataObjectContainer FindContainer(string key)
        {
            return _containers.FirstOrDefault(c => c.ContainerReference.Key == key);
        }

        internal DataObjectContainer GetContainer(DataContainerReference reference)
        {
            return _containers.FirstOrDefault(c => c.ContainerReference == reference);
        }

        public DataObject Resolve(DataReference reference)
        {
            if (reference == null)
            {
                return null;
            }
            return _containers.SelectMany(c => c.Objects).FirstOrDefault(o => o.DataIdentifier == reference.DataIdentifier);
        }

        public DataReference FindReference(long dataIdentifier)
        {
            return _containers.SelectMany(c => c.Objects).FirstOrDefault(o => o.DataIdentifier == dataIdentifier)?.GetDataReference();
        }

        public object GetProperty(DataReference entity, string propertyName)
        {
            var target = Bound(entity);
            return target.GetType().GetProperty(propertyName).GetValue(target);
        }

        public void SetProperty(DataReference entity, string propertyName, object value)
        {
            var target = Bound(entity);
            target.GetType().GetProperty(propertyName).SetValue(target, value);
        }

        public void RegisterProjectInitializationCommand(string fullCommandName)
        {
            if (!_initializationCommands.Contains(fullCommandName))
            {
                _initializationCommands.Add(fullCommandName);
            }
        }

        public string GetUniqueSystemDirectoryName(DataContainerReference container)
        {
            return _systemDirectoryNames.TryGetValue(container, out var name) ? name : null;
        }

        public void SetUniqueSystemDirectoryName(DataContainerReference container, string name)
        {
            _systemDirectoryNames[container] = name;
        }

        private DataObject Bound(DataReference entity)
        {
            return Resolve(entity) ?? throw new InvalidOperationException($"No data object {entity} in the project.");
        }
    }

    // The project's folder on disk: <temp>/modeling-project-<guid>/files, one design point "dp0".
    public class FileManager
    {
        internal FileManager()
        {
            ProjectFilesDirectoryPath = Path.Combine(Path.GetTempPath(), "modeling-project-" + Guid.NewGuid().ToString("N"), "files");
            Directory.CreateDirectory(ProjectFilesDirectoryPath);
        }

        public string ProjectFilesDirectoryPath { get; }

        public string DesignPointWorkDirectoryName => "dp0";
    }
}
