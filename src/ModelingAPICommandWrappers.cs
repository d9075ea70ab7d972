/*
 * Command handlers that take an argument dictionary and the target data object, drive the geometry
 * engine through ModelingAPI, and write the resulting document ids and file paths back into
 * project data under container locks. Several handlers first resolve a modeling anchor's document
 * with ReloadModelingDocumentIfNecessary, which opens the import source's file into a new document
 * object when the anchor has none, then read its id with GetDocumentId. Handlers that change a
 * specific document usually make it active and show its window first. Handlers that index
 * arguments without a ContainsKey check throw KeyNotFoundException when a key is missing.
 */
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Preference.Queries;
using Melmedex.Core.Units;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common.Import;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Services.Controls.Modeling;

namespace Melmedex.Modeling.Core
{
    public static class ModelingAPICommandWrappers
    {
        public static void CreateNewDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                           DataReference modelingObj)
        {
            // The new document's id is stored on the target's DocumentId property, with a write
            // lock on its container taken around the SetProperty call.
            string documentId = ModelingAPI.CreateNewDocument(true);
            using (CurrentContext.AsWriteContext.ContainerWriteLock(modelingObj.Container))
            {
                CurrentContext.AsWriteContext.Project.SetProperty(modelingObj, "DocumentId", documentId);
            }
            // Purging after creation leaves the new document with an empty undo history.
            ModelingAPI.PurgeUndoStack();
        }

        public static void OpenDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                      DataReference modelingObj)
        {
            // FilePath is required; OpenDocument records both the returned id and this path on the
            // target, then shows the window and purges undo.
            var filePath = (string)arguments["FilePath"];
            OpenDocument(modelingObj, filePath);
        }

        public static void ResyncDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                        DataReference modelingObj)
        {
            var modelingAnchorReference = (DataReference)arguments["ModelingAnchor"];
            // If the anchor reference does not bind to a Modeling object, the command does
            // nothing.
            if (!modelingAnchorReference.TryBind<Study.Services.Controls.Modeling.Modeling>(out var modelingAnchor))
            {
                return;
            }

            // This may open the import source's file if the anchor has no document yet; with
            // neither a document nor a path it is null, and the null id flows into ResyncDocument.
            DataReference documentReference = ReloadModelingDocumentIfNecessary(modelingAnchor);
            var documentId = GetDocumentId(documentReference);
            ModelingAPI.ResyncDocument(documentId);
            // When syncing occurs, the SDM name cache is cleared. Reset unique ID,
            // to ensure that none of the SDM names cause conflicts.
            modelingAnchor.AssignUniqueAssemblyName();
            // Cached model state is cleared after both the resync and the renaming.
            modelingAnchor.ClearCachedModelState();
        }

        public static void PublishDiscoveryPhysicsDataToModelCommandWrapper(Dictionary<string, object> arguments,
                                                       DataReference modelingObj)
        {
            var modelingAnchorReference = (DataReference)arguments["ModelingAnchor"];
            // FilePath is read before binding, so a missing key throws even when the anchor would
            // not bind.
            var publishDataFilePath = (string)arguments["FilePath"];
            if (!modelingAnchorReference.TryBind<Study.Services.Controls.Modeling.Modeling>(out var modelingAnchor))
            {
                return;
            }

            ModelingAPI.PublishDiscoveryPhysicsDataToModel(modelingAnchor, publishDataFilePath);
        }

        public static void DuplicateDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                           DataReference modelingObj)
        {
            var modelingAnchorReference = (DataReference)arguments["ModelingAnchor"];
            if (!modelingAnchorReference.TryBind<Study.Services.Controls.Modeling.Modeling>(out var modelingAnchor))
            {
                return;
            }

            // The document is resolved before the target path is read, so a missing
            // DuplicatedDocumentFilePath key fails after a document may already have been opened.
            DataReference documentReference = ReloadModelingDocumentIfNecessary(modelingAnchor);

            var filePath = (string)arguments["DuplicatedDocumentFilePath"];

            var documentId = GetDocumentId(documentReference);

            // The source document is made active and its window shown before it is duplicated.
            ModelingAPI.SetActiveDocument(documentId);
            ModelingAPI.ShowActiveDocWindow();

            string duplicatedDocumentId = ModelingAPI.DuplicateDocument(documentId, filePath);
            // The duplicate's id and path go onto modelingObj; the anchor's DocumentReference is
            // left unchanged here.
            using (CurrentContext.AsWriteContext.ContainerWriteLock(modelingObj.Container))
            {
                CurrentContext.AsWriteContext.Project.SetProperty(modelingObj, "DocumentId", duplicatedDocumentId);
                CurrentContext.AsWriteContext.Project.SetProperty(modelingObj, "SaveFilePath", filePath);
            }
        }

        public static void RemoveDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                        DataReference modelingObj)
        {
            // A missing or null Document entry makes this a no-op; otherwise the document is
            // removed with its files deleted.
            if (!arguments.ContainsKey("Document"))
            {
                return;
            }

            var documentReference = (DataReference)arguments["Document"];

            if (documentReference is null)
            {
                return;
            }

            RemoveDocument(documentReference, true);
        }

        public static void CloseDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                       DataReference modelingObj)
        {
            if (!arguments.ContainsKey("Document"))
            {
                return;
            }

            var documentReference = (DataReference)arguments["Document"];

            if (documentReference is null)
            {
                return;
            }

            // Unlike removal, closing only drops the document from the engine; its DocumentObject
            // and files stay in the project.
            string documentId = GetDocumentId(documentReference);
            ModelingAPI.RemoveDocument(documentId);
        }

        public static void ClearDocumentsCommandWrapper(Dictionary<string, object> arguments,
                                                        DataReference modelingObj)
        {
            // Engine documents are cleared first, then every object of type DataObject in the
            // modeling container is deleted under its write lock.
            ModelingAPI.ClearAllDocuments();

            DataObjectContainer container = ModelingContainerHelper.GetContainer();
            using (CurrentContext.AsWriteContext.ContainerWriteLock(container.ContainerReference))
            {
                container.DeleteDataObjectsByType<DataObject>();
            }
        }

        public static void ReplaceDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                         DataReference modelingObj)
        {
            var filePath = (string)arguments["FilePath"];
            var documentToReplace = (DataReference)arguments["DocumentToReplace"];
            // All three keys are required, and DeleteFiles must hold a bool; the old document is
            // removed before the replacement is created.
            var deleteFiles = (bool)arguments["DeleteFiles"];

            RemoveDocument(documentToReplace, deleteFiles);
            // A null or empty path creates a blank document; otherwise the file is opened.
            string documentId = string.IsNullOrEmpty(filePath)
                                ? ModelingAPI.CreateNewDocument(true)
                                : ModelingAPI.OpenDocument(filePath, true);
            using (CurrentContext.AsWriteContext.ContainerWriteLock(modelingObj.Container))
            {
                // The new id is written to modelingObj, not to documentToReplace, whose
                // DocumentObject is deleted when deleteFiles is true.
                CurrentContext.AsWriteContext.Project.SetProperty(modelingObj, "DocumentId", documentId);
            }

            ModelingAPI.ShowActiveDocWindow();
            ModelingAPI.PurgeUndoStack();
        }

        public static void SaveDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                      DataReference modelingObj)
        {
            var document = (DataReference)arguments["Document"];
            string filePath = (string)arguments["FilePath"];

            string docId = GetDocumentId(document);
            // The active id is captured before switching so it can be restored once the save
            // completes.
            string currentActiveDocumentId = ModelingAPI.GetActiveDocumentId();
            ModelingAPI.SetActiveDocument(docId);
            ModelingAPI.ShowActiveDocWindow();
            // Saving returns a document id that replaces the stored one. For example, saving
            // document B while A is active activates B, saves it, records B's new id and the path,
            // then reactivates A and shows its window.
            string newDocId = ModelingAPI.SaveDocument(docId, filePath);

            using (CurrentContext.AsWriteContext.ContainerWriteLock(document.Container))
            {
                CurrentContext.AsWriteContext.Project.SetProperty(document, "DocumentId", newDocId);
                CurrentContext.AsWriteContext.Project.SetProperty(document, "SaveFilePath", filePath);
            }

            // We need to set the active document back to the 
            // previous document which has the window open
            if (docId != currentActiveDocumentId)
            {
                ModelingAPI.SetActiveDocument(currentActiveDocumentId);
                ModelingAPI.ShowActiveDocWindow();
            }
        }

        public static void SetActiveDocumentCommandWrapper(Dictionary<string, object> arguments,
                                                           DataReference modelingObj)
        {
            var document = (DataReference)arguments["Document"];
            // The id is read under a read lock, and the document is activated while that lock is
            // still held; no window is shown here, unlike the other handlers.
            using (CurrentContext.AsQueryContext.ContainerReadLock(document.Container))
            {
                var documentId = (string)CurrentContext.AsQueryContext.Project.GetProperty(document, "DocumentId");
                ModelingAPI.SetActiveDocument(documentId);
            }
        }

        public static void SetDocumentDisplayNameCommandWrapper(Dictionary<string, object> arguments, DataReference modelingObj)
        {
            // Both ModelingAnchor and DisplayName must be present; otherwise nothing happens.
            if (!arguments.ContainsKey("ModelingAnchor") || !arguments.ContainsKey("DisplayName"))
            {
                return;
            }

            var modelingAnchorReference = (DataReference)arguments["ModelingAnchor"];

            if (!modelingAnchorReference.TryBind<Study.Services.Controls.Modeling.Modeling>(out var modelingAnchor))
            {
                return;
            }

            var displayName = (string)arguments["DisplayName"];

            SetDocumentDisplayName(modelingAnchor, displayName);
        }

        public static void SetDocumentDisplayName(Study.Services.Controls.Modeling.Modeling modelingAnchor, string displayName)
        {
            // Resolving may open the import file first; the document is then activated and
            // renamed, and only after that is its window shown.
            DataReference documentReference = ReloadModelingDocumentIfNecessary(modelingAnchor);
            var docId = GetDocumentId(documentReference);

            ModelingAPI.SetActiveDocument(docId);
            ModelingAPI.SetDocumentDisplayName(docId, displayName);
            ModelingAPI.ShowActiveDocWindow();
        }

        public static void ExecuteScriptCommandWrapper(Dictionary<string, object> arguments,
                                                       DataReference modelingObj)
        {
            var script = (string)arguments["Script"];
            // A false result from the engine becomes a CommandFailedException whose message
            // includes the full script text.
            if (!ModelingAPI.ExecuteScript(script))
            {
                throw new CommandFailedException($"ExecuteScript command failed with the argument: {script}");
            }
        }

        public static void UpdateParameters(Dictionary<string, object> arguments,
                                            DataReference modelingObj)
        {
            var modelingAnchorReference = (DataReference)arguments["ModelingAnchor"];
            // Status must be an Output<object>; the engine's update status is handed back to the
            // caller through it.
            var statusOutput = (Output<object>)arguments["Status"];

            if (!modelingAnchorReference.TryBind<Study.Services.Controls.Modeling.Modeling>(out var modelingImport))
            {
                return;
            }

            var documentReference = ReloadModelingDocumentIfNecessary(modelingImport);
            // TakeWriteLockIfNecessary wraps the whole update, including the state change below.
            using (ContainerLockHelper.TakeWriteLockIfNecessary(modelingImport.Container.ContainerReference))
            {
                ModelingImportSource importSource = modelingImport.ModelingImportSource;
                var documentId = GetDocumentId(documentReference);

                ModelingAPI.SetActiveDocument(documentId);
                ModelingAPI.ShowActiveDocWindow();
                // The engine receives the import source's geometry dimensions for the now active
                // document.
                ModelingParameterUpdateStatus status = ModelingAPI.UpdateParameters(documentId,
                    importSource.GetGeometryDimensions());
                statusOutput.Set(status);

                // The generated data is marked Consistent once the call returns; the status value
                // itself is only handed out through Status.
                importSource.GeneratedDataInfo.GeneratedDataState = Melmedex.Study.Core.State.GeneratedDataState.Consistent;
            }
        }

        public static void SynchronizeUnitsCommandWrapper(Dictionary<string, object> arguments, DataReference modelingObj)
        {
            string unitSystemName = UnitsManager.GetUserUnitSystem();

            string angleUnit = UnitsManager.GetQuantityUnitForUnitSystem(unitSystemName, "Angle");
            // The angle unit is applied before the length check, so it stays changed even when the
            // length unit is rejected below.
            ModelingAPI.SetDocumentAngleUnit(angleUnit);

            string lengthUnit = UnitsManager.GetQuantityUnitForUnitSystem(unitSystemName, "Length");
            // A length change the engine reports as invalid aborts with a user-readable message,
            // leaving the length unit and precision untouched.
            if (!ModelingAPI.IsValidLengthUnitChange(lengthUnit))
            {
                throw new UserReadableFailureException(Melmedex.Core.Locale.Message.Format(
                        "Error Setting Geometry Length Unit: One or more geometry models had a unit system " +
                        "defined that is incompatible with the selected unit system.  This can occur if the unit " +
                        "system change would require internal geometry model scaling. The length unit for the " +
                        "Geometry Modeling task remains unchanged. Other tasks will use the new length unit."));
            }

            ModelingAPI.SetDocumentLengthUnit(lengthUnit);
            ModelingAPI.NotifyUserOfUnsupportedLengthUnit(lengthUnit);

            const string key = "NumberOfSignificantDigits";
            object query = GetPreferenceValueQuery.InvokeAndWait(CurrentContext.AsQueryContext, key);
            // The preference value is unboxed directly, so anything other than a boxed int throws
            // InvalidCastException.
            int numSigDigits = (int)query;

            ModelingAPI.SetPrecision(numSigDigits);
        }

        public static void SynchronizeBackgroundColorCommandWrapper(Dictionary<string, object> arguments, DataReference modelingObj)
        {
            // Only the first element of the AIM.Theme preference array is used; an empty array
            // throws IndexOutOfRangeException.
            string preferenceThemeColor = ((string[])GetPreferenceValueQuery.InvokeAndWait(CurrentContext.AsQueryContext, "AIM.Theme"))[0];
            ModelingAPI.SynchronizeBackgroundColor(preferenceThemeColor);
        }

        public static void ReloadModelingDocumentCommandWrapper(Dictionary<string, object> arguments, DataReference modelingObj)
        {
            if (!arguments.ContainsKey("ModelingAnchor"))
            {
                return;
            }

            var modelingAnchorReference = (DataReference)arguments["ModelingAnchor"];
            // FilePath is optional here; when it is absent or null, the import source's path is
            // used instead.
            var filePath = (string)(arguments.ContainsKey("FilePath") ? arguments["FilePath"] : null);
            if (!modelingAnchorReference.TryBind<Study.Services.Controls.Modeling.Modeling>(out Study.Services.Controls.Modeling.Modeling modelingAnchor))
            {
                return;
            }
            // The returned reference is discarded; only the loading side effect matters to this
            // command.
            ReloadModelingDocumentIfNecessary(modelingAnchor, filePath);
        }

        // Private Functions
        private static void RemoveDocument(DataReference document, bool deleteFiles)
        {
            // The DocumentObject is bound under a read lock so its id and save path can be used
            // after the lock is released.
            DataContainerReference containerReference = document.Container;
            DocumentObject documentObject;
            using (ContainerLockHelper.TakeReadLockIfNecessary(containerReference))
                {documentObject = document.Bind<DocumentObject>();}
            // The engine drops the document even when files are kept; the DocumentObject itself is
            // deleted only when deleteFiles is true.
            ModelingAPI.RemoveDocument(documentObject.DocumentId);

            if (!deleteFiles)
            {
                return;
            }

            try //Delete backed up file
            {
                // Only IOException is swallowed; any other failure from file deletion propagates
                // before the DocumentObject is deleted.
                ModelingFileHelper.DeleteAssociatedFiles(documentObject.SaveFilePath);
            }
            catch (System.IO.IOException)
            {
                //Ignore expecting back up file may be in use
            }

            DataObjectContainer container = ModelingContainerHelper.GetContainer();
            using (ContainerLockHelper.TakeWriteLockIfNecessary(container.ContainerReference))
            {
                container.DeleteDataObject(documentObject);
            }
        }

        private static string GetDocumentId(DataReference docReference)
        {
            // An anchor with no document and no file to open has no id; the API calls ignore null.
            if (docReference == null)
            {
                return null;
            }

            string docId;
            using (ContainerLockHelper.TakeReadLockIfNecessary(docReference.Container))
            {
                // The DocumentId property is cast to string, the type the Set calls in this class
                // store.
                docId = (string)CurrentContext.AsQueryContext.Project.GetProperty(docReference, "DocumentId");
            }

            return docId;
        }

        private static DataReference ReloadModelingDocumentIfNecessary(Study.Services.Controls.Modeling.Modeling modelingAnchor, string filePath = null)
        {
            // An existing document reference wins, and any filePath argument is then ignored.
            if (modelingAnchor.DocumentReference != null)
            {
                return modelingAnchor.DocumentReference;
            }
            // Path precedence is the explicit filePath, else the import source's FilePath; with
            // both empty there is nothing to open, and null is returned.
            if (string.IsNullOrEmpty(filePath))
            {
                if (string.IsNullOrEmpty(modelingAnchor.ModelingImportSource.FilePath))
                {
                    return null;
                }
                filePath = modelingAnchor.ModelingImportSource.FilePath;
            }

            Study.Services.Controls.Modeling.DocumentObject documentObject = null;
            // The modeling container is created on demand, and a new DocumentObject named Document
            // is added under its write lock.
            DataObjectContainer container = ModelingContainerHelper.GetOrCreateContainer(CurrentContext.AsWriteContext);
            using (container.LockForWrites(CurrentContext.AsWriteContext))
            {
                documentObject = new Study.Services.Controls.Modeling.DocumentObject("Document", container);
            }

            DataReference documentReference = documentObject.GetDataReference();
            // The file is opened before the anchor is linked, so if opening throws, the anchor
            // keeps no reference while the new DocumentObject remains in the container.
            OpenDocument(documentReference, filePath);

            using (ContainerLockHelper.TakeWriteLockIfNecessary(modelingAnchor.Container.ContainerReference))
            {
                // Linking the anchor means later calls take the early return above instead of
                // reopening.
                modelingAnchor.DocumentReference = documentReference;
            }

            return documentReference;
        }

        private static void OpenDocument(DataReference documentReference, string filePath)
        {
            // Opening returns the engine's id, which is recorded with the path on the document
            // object before the window is shown and the undo stack purged.
            string documentId = ModelingAPI.OpenDocument(filePath, true);

            using (CurrentContext.AsWriteContext.ContainerWriteLock(documentReference.Container))
            {
                CurrentContext.AsWriteContext.Project.SetProperty(documentReference, "DocumentId", documentId);
                CurrentContext.AsWriteContext.Project.SetProperty(documentReference, "SaveFilePath", filePath);
            }

            ModelingAPI.ShowActiveDocWindow();
            ModelingAPI.PurgeUndoStack();
        }
    }
}
