// Stand-in for the host framework's persistence: the project's containers and data objects saved
// to one JSON file and read back, the owning add-in asked to create and take back its containers.
// A Modeling anchor keeps its import source; its document, open in this session's editor, is not kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Persistence;
using Melmedex.Core.Units;
using Melmedex.Study.Core.Common.Geometry;
using Anchor = Melmedex.Study.Services.Controls.Modeling.Modeling;

namespace Melmedex.Core.Persistence
{
    public interface IStorageObjectReader
    {
    }

    public interface IStorageObjectWriter
    {
    }

    public enum PersistenceScope
    {
        Project
    }

    public class PersistenceContext
    {
        public PersistenceContext(Project project)
        {
            Project = project;
        }

        public Project Project { get; }

        public void ReKeyContainer(DataContainerReference container, string key)
        {
            container.Key = key;
        }
    }
}

namespace Melmedex.Core.DataModel.ProjectSystem
{
    public partial class Project
    {
        // Saved: properties with a public getter and setter whose values are strings, numbers,
        // bools, enums or data references.
        private static IEnumerable<PropertyInfo> SavedProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Where(p => p.PropertyType == typeof(string) || p.PropertyType == typeof(bool) || p.PropertyType.IsEnum
                    || p.PropertyType == typeof(DataReference) || (p.PropertyType.IsPrimitive && p.PropertyType != typeof(char)) || p.PropertyType == typeof(decimal));
        }

        internal void SaveTo(string path)
        {
            var containers = new JsonArray();
            foreach (var container in _containers)
            {
                var objects = new JsonArray();
                foreach (var dataObject in container.Objects)
                {
                    var properties = new JsonObject();
                    foreach (var property in SavedProperties(dataObject.GetType()).Where(p => !(dataObject is Anchor && p.Name == nameof(Anchor.DocumentReference))))
                    {
                        object value = property.GetValue(dataObject);
                        if (value is DataReference reference)
                        {
                            properties[property.Name] = reference.DataIdentifier;
                        }
                        else if (value != null)
                        {
                            properties[property.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
                        }
                    }
                    var source = (dataObject as Anchor)?.ModelingImportSource;
                    objects.Add(new JsonObject
                    {
                        ["clrType"] = dataObject.GetType().AssemblyQualifiedName,
                        ["typeName"] = dataObject.TypeName,
                        ["id"] = dataObject.DataIdentifier,
                        ["properties"] = properties,
                        ["importSource"] = source == null ? null : new JsonObject
                        {
                            ["filePath"] = source.FilePath,
                            ["dimensions"] = new JsonArray(source.GeometryDimensions.Select(d => (JsonNode)new JsonObject
                                { ["cadName"] = d.CadName, ["value"] = d.Value.Value, ["unit"] = d.Value.Unit, ["unitType"] = d.UnitType }).ToArray()),
                            ["pendingChanges"] = new JsonArray(source.GeneratedDataInfo.PendingChanges.Select(c => (JsonNode)c).ToArray())
                        }
                    });
                }
                containers.Add(new JsonObject
                {
                    ["key"] = container.ContainerReference.Key,
                    ["name"] = container.ContainerReference.Name,
                    ["typeKey"] = container.TypeKey,
                    ["systemDirectory"] = GetUniqueSystemDirectoryName(container.ContainerReference),
                    ["objects"] = objects
                });
            }
            var root = new JsonObject { ["containers"] = containers };
            File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static Project OpenFrom(string path, Session session)
        {
            var root = JsonNode.Parse(File.ReadAllText(path));
            var project = new Project();
            if (session.Project != null)
            {
                project._initializationCommands.AddRange(session.Project.InitializationCommands);
            }

            var loaded = new List<(DataObjectContainer Container, bool Owned)>();
            var pending = new List<(DataObject Object, JsonObject Properties)>();
            foreach (var savedContainer in root["containers"].AsArray())
            {
                string typeKey = (string)savedContainer["typeKey"];
                // A container whose type key starts with the add-in's type name is the add-in's:
                // the add-in creates it and takes it back.
                var addin = session.Addin;
                bool owned = addin != null && typeKey.StartsWith(addin.GetType().FullName + ":", StringComparison.Ordinal);
                var container = (owned ? addin.CreateContainer(typeKey) as DataObjectContainer : null) ?? new DataObjectContainer(typeKey);
                var reference = project.AddContainer(container, (string)savedContainer["name"], (string)savedContainer["key"]);
                string systemDirectory = (string)savedContainer["systemDirectory"];
                if (systemDirectory != null)
                {
                    project.SetUniqueSystemDirectoryName(reference, systemDirectory);
                }

                foreach (var savedObject in savedContainer["objects"].AsArray())
                {
                    var type = Type.GetType((string)savedObject["clrType"], true);
                    var dataObject = (DataObject)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                        null, new object[] { (string)savedObject["typeName"], container }, CultureInfo.InvariantCulture);
                    long id = (long)savedObject["id"];
                    dataObject.DataIdentifier = id;
                    DataObject.KeepIdentifiersAbove(id);
                    if (dataObject is Anchor anchor && savedObject["importSource"] is JsonObject source)
                    {
                        anchor.ModelingImportSource.FilePath = (string)source["filePath"];
                        foreach (var d in source["dimensions"].AsArray())
                        {
                            anchor.ModelingImportSource.SetGeometryDimension(new GeometryDimension((string)d["cadName"],
                                new Quantity((double)d["value"], (string)d["unit"]), (string)d["unitType"]));
                        }
                        // Pending as when saved: only the saved changes.
                        anchor.ModelingImportSource.GeneratedDataInfo.GeneratedDataState = Melmedex.Study.Core.State.GeneratedDataState.Consistent;
                        foreach (var change in source["pendingChanges"].AsArray())
                        {
                            anchor.ModelingImportSource.GeneratedDataInfo.MarkChanged((string)change);
                        }
                    }
                    pending.Add((dataObject, savedObject["properties"].AsObject()));
                }
                loaded.Add((container, owned));
            }

            // Properties are set once every object exists, so references between them resolve.
            foreach (var (dataObject, properties) in pending)
            {
                foreach (var property in SavedProperties(dataObject.GetType()))
                {
                    var saved = properties[property.Name];
                    if (saved == null)
                    {
                        continue;
                    }
                    object value;
                    if (property.PropertyType == typeof(DataReference))
                    {
                        value = project.FindReference((long)saved);
                    }
                    else if (property.PropertyType.IsEnum)
                    {
                        value = Enum.Parse(property.PropertyType, (string)saved);
                    }
                    else
                    {
                        value = Convert.ChangeType((string)saved, property.PropertyType, CultureInfo.InvariantCulture);
                    }
                    property.SetValue(dataObject, value);
                }
            }

            foreach (var (container, owned) in loaded.Where(l => l.Owned))
            {
                session.Addin.OnContainerLoad(container, container.ContainerReference, new PersistenceContext(project));
            }
            return project;
        }
    }
}
