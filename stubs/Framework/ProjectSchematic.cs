// Stand-in for the host's project schematic: the system properties of a container (its unique
// system directory name) and data references of a container by type, from the project's data.
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;

namespace Melmedex.ProjectSchematic
{
    public class SystemPropertyDictionary : Dictionary<string, List<string>>
    {
    }
}

namespace Melmedex.ProjectSchematic.Queries
{
    public static class GetSystemPropertiesForContainerQuery
    {
        // propertyNames: the properties wanted, all when null.
        public static SystemPropertyDictionary InvokeAndWait(IQueryContext context, DataContainerReference container, IEnumerable<string> propertyNames)
        {
            var properties = new SystemPropertyDictionary();
            string directoryName = context.Project.GetUniqueSystemDirectoryName(container);
            if (!string.IsNullOrEmpty(directoryName))
            {
                properties["UniqueSystemDirectoryName"] = new List<string> { directoryName };
            }
            if (propertyNames != null)
            {
                foreach (var key in properties.Keys.Except(propertyNames).ToList())
                {
                    properties.Remove(key);
                }
            }
            return properties;
        }
    }

    public static class GetUniqueSystemDirectoryNameForContainerQuery
    {
        public static string InvokeAndWait(IQueryContext context, DataContainerReference container)
        {
            return context.Project.GetUniqueSystemDirectoryName(container);
        }
    }
}

namespace Melmedex.Addins.Infrastructure.StaticHelpers
{
    public static class ProjectSchematicHelper
    {
        // typeName matches the data object's type name or its class name.
        public static IEnumerable<DataReference> GetDataReferencesByType(IFullContext context, DataContainerReference container, string typeName)
        {
            return context.Project.GetContainer(container).Objects
                .Where(o => o.TypeName == typeName || o.GetType().Name == typeName)
                .Select(o => o.GetDataReference())
                .ToList();
        }
    }
}

namespace Melmedex.Core
{
    public class DesignDocument
    {
        public string DocumentId { get; set; }
    }
}
