// Stand-in for the host framework's data model: data objects held in containers, named by
// references (container, session-wide id, type name).
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel.ProjectSystem;

namespace Melmedex.Core.DataModel
{
    public interface IReadDataModel
    {
    }

    public class DataReference
    {
        public DataReference(DataContainerReference container, long dataIdentifier, string type)
        {
            Container = container;
            DataIdentifier = dataIdentifier;
            Type = type;
        }

        public DataContainerReference Container { get; }

        public long DataIdentifier { get; }

        public string Type { get; }

        public override bool Equals(object obj)
        {
            return obj is DataReference other && ReferenceEquals(other.Container, Container) && other.DataIdentifier == DataIdentifier;
        }

        public override int GetHashCode()
        {
            return DataIdentifier.GetHashCode();
        }

        public override string ToString()
        {
            return "@" + DataIdentifier;
        }
    }

    public class DataReferenceSet : List<DataReference>
    {
    }
}

namespace Melmedex.Core.DataModel.ProjectSystem
{
    public class DataContainerReference
    {
        internal DataContainerReference(string key, string name)
        {
            Key = key;
            Name = name;
        }

        public string Key { get; internal set; }

        public string Name { get; internal set; }

        public override string ToString()
        {
            return $"{Name} ({Key})";
        }
    }
}

namespace Melmedex.Core.DataModel.DataObjects
{
    public interface IDataContainer
    {
    }

    public class DataObject
    {
        // One counter for the whole session, so "@N" names one object.
        private static long _lastIdentifier;

        protected DataObject(string typeName, DataObjectContainer container)
        {
            TypeName = typeName;
            Container = container;
            DataIdentifier = ++_lastIdentifier;
            container.ObjectList.Add(this);
        }

        public string TypeName { get; }

        public DataObjectContainer Container { get; }

        internal long DataIdentifier { get; set; }

        public DataReference GetDataReference()
        {
            return new DataReference(Container.ContainerReference, DataIdentifier, TypeName);
        }

        // Keeps fresh ids above an id given back by a loaded project.
        internal static void KeepIdentifiersAbove(long identifier)
        {
            _lastIdentifier = Math.Max(_lastIdentifier, identifier);
        }
    }

    public class DataContainer
    {
        internal readonly List<DataObject> ObjectList = new List<DataObject>();

        public DataContainerReference ContainerReference { get; internal set; }

        internal IEnumerable<DataObject> Objects => ObjectList;

        public IEnumerable<T> GetDataObjectsByType<T>()
        {
            return ObjectList.OfType<T>().ToList();
        }
    }

    public class DataObjectContainer : DataContainer, IDataContainer
    {
        public DataObjectContainer(string typeKey)
        {
            TypeKey = typeKey;
        }

        public string TypeKey { get; }

        public void DeleteDataObject(DataObject dataObject)
        {
            ObjectList.Remove(dataObject);
        }

        public void DeleteDataObjectsByType<T>()
        {
            ObjectList.RemoveAll(o => o is T);
        }

        // The session's reentrant lock on this container.
        public IDisposable LockForWrites(IFullContext context)
        {
            return context.ContainerWriteLock(ContainerReference);
        }
    }
}

namespace Melmedex.Core.DataSpecs
{
    public enum ExposureLevel
    {
        Developer,
        Documented,
        External,
        Internal,
        Public
    }
}
