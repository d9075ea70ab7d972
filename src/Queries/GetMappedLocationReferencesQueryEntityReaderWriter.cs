using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using System.CodeDom.Compiler;

namespace Melmedex.Modeling.Core.Queries
{
    [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
    public class GetMappedLocationReferencesQueryEntityReader
    {
        public const string TypeString = "GetMappedLocationReferencesQuery";
        protected readonly DataReference _entity;
        private readonly IReadDataModel _project;
        public GetMappedLocationReferencesQueryEntityReader(DataReference entityReference, IReadDataModel project)
        {
            if (entityReference.Type != TypeString)
            {
                throw new System.ArgumentException("Expected entity of type GetMappedLocationReferencesQuery, got " + entityReference.DataIdentifier.ToString(), "entityReference");
            }
            _entity = entityReference;
            _project = project;
        }
    }

    [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
    public class GetMappedLocationReferencesQueryEntityWriter : GetMappedLocationReferencesQueryEntityReader
    {
        private readonly Project _project;
        public GetMappedLocationReferencesQueryEntityWriter(DataReference entityReference, Project project) : base(entityReference, project)
        {
            _project = project;
        }
    }
}
