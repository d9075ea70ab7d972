/*
 * Two internal Modeling queries each take a document reference, read the document's DocumentId
 * while holding a read lock on its container, and pass that id to ModelingAPI. One returns the
 * part manager found for the id, and the other returns whether the document has valid model data.
 * The lock is released when the using block exits, including when an exception is thrown.
 */
using System.ComponentModel;
using System.Reflection;

using Melmedex.Core;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataSpecs;

using Melmedex.Study.Core.PartManagement.Contracts;

namespace Melmedex.Modeling.Core.Queries
{
    [Query("GetPartMgr", Namespace = "Modeling", Exposure = ExposureLevel.Internal)]
    public class GetPartMgr : IQuery
    {
        [Parameter]
        public DataReference DocumentReference;
        [Parameter(IsReturnValue = true)]
        public Output<object> PartMgrPtr;
        public void Execute(IQueryContext context)
        {
            using (CurrentContext.AsQueryContext.ContainerReadLock(DocumentReference.Container))
            {
                // The cast throws InvalidCastException if the property holds a non-string value; a
                // null value passes through as null.
                string docId = (string)context.Project.GetProperty(DocumentReference, nameof(DesignDocument.DocumentId));
                IPartManager partManager = ModelingAPI.GetPartMgrPtr(docId);
                // The result is stored as a plain object in the output.
                PartMgrPtr.Set(partManager);
            }
        }
    }

    [Query("HasValidModelData", Namespace = "Modeling", Exposure = ExposureLevel.Internal)]
    public class HasValidModelData : IQuery
    {
        [Parameter]
        public DataReference DocumentReference;
        [Parameter(IsReturnValue = true)]
        public Output<bool> Valid;
        public void Execute(IQueryContext context)
        {
            using (CurrentContext.AsQueryContext.ContainerReadLock(DocumentReference.Container))
            {
                string docId = (string)context.Project.GetProperty(DocumentReference, nameof(DesignDocument.DocumentId));
                // The id is read and checked under the same container lock, as in GetPartMgr.
                bool valid = ModelingAPI.HasValidModelData(docId);
                Valid.Set(valid);
            }
        }
    }
}
