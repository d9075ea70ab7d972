// Stand-in for the simulation services' modeling control: the Modeling anchor of a task, the
// document objects of the modeling container, and helpers for the container, its files and the
// add-in's Modeling.* commands (invoked by name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common.Geometry.ImportSynchronization;
using Melmedex.Study.Core.Common.Import;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.OutputModels;

namespace Melmedex.Study.Services.Controls.Modeling
{
    public enum DocumentMode
    {
        Design,
        Model,
    }

    // A geometry document of the modeling container; DocumentId is the editor's key for it.
    public class DocumentObject : DataObject
    {
        // The name ("Document") labels the kind of object; references carry the class name as
        // their type, by which the add-in looks documents up.
        public DocumentObject(string name, DataObjectContainer container)
            : base(nameof(DocumentObject), container)
        {
        }

        public string DocumentId { get; set; }
        public string SaveFilePath { get; set; }
        public DocumentMode ActivatedMode { get; set; }
    }

    // The modeling part of a task: where its geometry comes from, the document it is edited in
    // and the model it produces.
    public class Modeling : DataObject
    {
        private static int _assemblyNames;

        internal Modeling(string name, DataObjectContainer container)
            : base(nameof(Modeling), container)
        {
            AssignUniqueAssemblyName();
        }

        public DataReference DocumentReference { get; set; }
        public ModelingImportSource ModelingImportSource { get; } = new ModelingImportSource();
        public OutputModel OutputModel { get; } = new OutputModel();
        // The name the model's assembly goes by downstream; unique in the session.
        public string AssemblyName { get; private set; }

        public ModelManagement GetModelManagement()
        {
            return ModelManagement.Instance;
        }

        // Gives every body and face of the topology a model id (kept for those already known) and
        // keeps the topology for ModelSynchronizer.
        public void SynchPersistedReferenceMapFromCachedReferenceCollection(CachedReferenceCollection topology)
        {
            foreach (var body in topology.Bodies)
            {
                OutputModel.ReferenceManager.GetOrAssign(body.Id);
                body.Faces.ForEach(face => OutputModel.ReferenceManager.GetOrAssign(face.Id));
            }
            OutputModel.Cached = topology;
        }

        // Model ids of the editor references, in order; an id the model does not know after
        // synchronising with the document is left out.
        public IEnumerable<ulong> ConvertModelManagerIdsToAimIds(List<int> referenceIds)
        {
            if (referenceIds.Any(id => !OutputModel.ReferenceManager.TryGetId(id, out _)))
            {
                Synchronize();
            }
            var modelIds = new List<ulong>();
            foreach (int referenceId in referenceIds)
            {
                if (OutputModel.ReferenceManager.TryGetId(referenceId, out ulong id))
                {
                    modelIds.Add(id);
                }
            }
            return modelIds;
        }

        public void AssignUniqueAssemblyName()
        {
            AssemblyName = "Assembly" + ++_assemblyNames;
        }

        public void ClearCachedModelState()
        {
            OutputModel.ClearCache();
        }

        // Closes the document through the add-in's command and forgets it (a reload opens the file again).
        public void CloseDocument()
        {
            if (DocumentReference == null)
            {
                return;
            }
            CurrentContext.AsCommandContext.InvokeAsync(name: "Modeling.CloseDocument",
                args: new ArgumentDictionary { ["Document"] = DocumentReference }).Wait();
            using (ContainerLockHelper.TakeWriteLockIfNecessary(Container.ContainerReference))
            {
                DocumentReference = null;
            }
        }

        // Fills the output model from the document's topology.
        internal void Synchronize()
        {
            GetModelManagement().SynchronizeWithModelingTask(this, out var topology);
            SynchPersistedReferenceMapFromCachedReferenceCollection(topology);
            ModelSynchronizer.Synchronize(OutputModel, null, OutputModel.GetReferenceManager());
        }
    }

    public static class ModelingContainerHelper
    {
        // Key of the project's modeling container.
        public const string MagicKey = "Modeling";

        // The add-in's container type (its type name first, so a loaded project hands it back to it).
        internal const string ContainerTypeKey = "Melmedex.Modeling.Core.Addin:Default";

        public static DataObjectContainer CreateContainer()
        {
            return new DataObjectContainer(ContainerTypeKey);
        }

        public static void CreateAndRegisterContainer(IFullContext context)
        {
            context.GetOrCreateContainer();
        }

        // The project's modeling container, null when it has none.
        public static DataObjectContainer GetContainer()
        {
            return CurrentContext.AsQueryContext.Project.FindContainer(MagicKey);
        }

        public static bool TryGetContainer(out DataObjectContainer container)
        {
            container = GetContainer();
            return container != null;
        }

        public static DataObjectContainer GetOrCreateContainer(this IFullContext context)
        {
            var container = context.Project.FindContainer(MagicKey);
            if (container == null)
            {
                container = CreateContainer();
                context.Project.AddContainer(container, "Modeling", MagicKey);
            }
            return container;
        }
    }

    // The files of the modeling documents: each document's saved file and its backup "<file>.bak".
    public static class ModelingFileHelper
    {
        public static IEnumerable<string> GetAllModelingFiles()
        {
            var container = ModelingContainerHelper.GetContainer();
            if (container == null)
            {
                return Enumerable.Empty<string>();
            }
            return container.GetDataObjectsByType<DocumentObject>().Select(d => d.SaveFilePath).Where(File.Exists).ToList();
        }

        public static IEnumerable<string> GetAssociatedFiles(DataReference document)
        {
            return document.TryBind(out DocumentObject documentObject) && File.Exists(documentObject.SaveFilePath)
                ? new[] { documentObject.SaveFilePath }
                : Array.Empty<string>();
        }

        public static void DeleteAssociatedFiles(string saveFilePath)
        {
            if (string.IsNullOrEmpty(saveFilePath))
            {
                return;
            }
            File.Delete(saveFilePath);
            File.Delete(BackupPath(saveFilePath));
        }

        internal static string BackupPath(string file)
        {
            return file + ".bak";
        }
    }

    // Runs the add-in's modeling commands by name for the services.
    public class ModelingCommandAndQueryAdapter
    {
        public string GetFullCommandName(string commandName)
        {
            return "Modeling." + commandName;
        }

        // Opens the anchor's file when it has no document yet.
        public void ReloadDocumentIfNecessary(DataReference modelingReference)
        {
            if (modelingReference.TryBind(out Modeling modeling) && modeling.DocumentReference == null
                && !string.IsNullOrEmpty(modeling.ModelingImportSource.FilePath))
            {
                Invoke("ReloadDocument", modelingReference);
            }
        }

        public void UpdateParameters(DataReference modelingReference)
        {
            Invoke("UpdateParameters", modelingReference);
        }

        private void Invoke(string commandName, DataReference modelingReference)
        {
            CurrentContext.AsCommandContext.InvokeAsync(name: GetFullCommandName(commandName),
                args: new ArgumentDictionary { ["ModelingAnchor"] = modelingReference }).Wait();
        }
    }
}
