/*
 * Finds the project data reference for the modeling document that ModelingAPI reports as active.
 * It scans the DocumentObject references in the given container and compares each one's DocumentId
 * property, which is read under a container read lock.
 */
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Modeling.Core;
using Melmedex.Study.Services.Controls.Modeling;

namespace Melmedex.Modeling.Modeling.Schematic
{
    public class ProjectSchematicModelingHelper
    {

        public static DataReference GetActiveDocumentReference(IFullContext context, DataObjectContainer modelingContainer)
        {
            // Active document
            var docId = ModelingAPI.GetActiveDocumentId();

            var docs = ProjectSchematicHelper.GetDataReferencesByType(context, modelingContainer.ContainerReference, typeof(DocumentObject).Name);

            foreach (var doc in docs)
            {
                string currentDocId;
                using (context.ContainerReadLock(doc.Container))
                {
                    currentDocId = (string)context.Project.GetProperty(doc, "DocumentId");
                }

                // The first match is returned; with no match, or no documents at all, the result
                // is null.
                if (currentDocId == docId)
                    return doc;
            }

            return null;
        }

    }
}
