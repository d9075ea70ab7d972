// Stand-in for the simulation services' tasks: a task with its Modeling anchor in the project's
// ASim container, the host actions on tasks (create, rename, set a geometry dimension) and the
// task helper the add-in calls.
using System;
using System.Collections.ObjectModel;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.Events;
using Melmedex.Core.Units;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Services.Tasks.Modeling;
using Anchor = Melmedex.Study.Services.Controls.Modeling.Modeling;

namespace Melmedex.Study.Tasks
{
    public class Task : DataObject
    {
        internal Task(string name, DataObjectContainer container)
            : base(nameof(Task), container)
        {
        }

        public string DisplayText { get; set; }
        public DataReference ModelingAnchor { get; set; }
        // How many times the task was signalled modified.
        public int ModifiedCount { get; set; }
    }

    // The host's actions on modeling tasks; each publishes the event the host publishes.
    public static class ModelingTaskFactory
    {
        // Makes a task and its Modeling anchor importing the file, in the ASim container (made
        // when the project has none), and publishes EntitiesCreated.
        public static Task Create(IFullContext context, string displayText, string filePath)
        {
            var container = context.Project.FindContainer(DataContainerHelper.ASimKey);
            if (container == null)
            {
                container = new DataObjectContainer(DataContainerHelper.ASimKey);
                context.Project.AddContainer(container, DataContainerHelper.ASimKey, DataContainerHelper.ASimKey);
            }
            Task task;
            using (context.ContainerWriteLock(container.ContainerReference))
            {
                task = new Task("Task", container) { DisplayText = displayText };
                var anchor = new Anchor("Modeling", container);
                anchor.ModelingImportSource.FilePath = filePath;
                task.ModelingAnchor = anchor.GetDataReference();
            }
            var created = new StandardEvent("EntitiesCreated", "DataModel", nameof(ModelingTaskFactory));
            created.AddData("Entities", new DataReferenceSet { task.GetDataReference(), task.ModelingAnchor });
            context.EventManager.PublishAndWait(created);
            return task;
        }

        // Sets the task's DisplayText and publishes EntityModified naming that property.
        public static void Rename(Task task, string displayText)
        {
            var context = CurrentContext.AsWriteContext;
            using (context.ContainerWriteLock(task.Container.ContainerReference))
            {
                task.DisplayText = displayText;
            }
            var modified = new StandardEvent("EntityModified", "DataModel", nameof(ModelingTaskFactory));
            modified.AddData("Entity", task.GetDataReference());
            modified.AddData("Properties", new ReadOnlyCollection<string>(new[] { nameof(Task.DisplayText) }));
            context.EventManager.PublishAndWait(modified);
        }

        // Sets a dimension of the task's import source (unitType: "Length", "Angle"), which then
        // has pending changes.
        public static void SetGeometryDimension(Task task, string cadName, Quantity value, string unitType)
        {
            if (!ModelingTaskHelper.TryGetModelingAnchor(task, out var anchor))
            {
                throw new ArgumentException($"Task {task.DisplayText} has no Modeling anchor.");
            }
            using (CurrentContext.AsWriteContext.ContainerWriteLock(anchor.Container.ContainerReference))
            {
                anchor.ModelingImportSource.SetGeometryDimension(new GeometryDimension(cadName, value, unitType));
            }
        }
    }
}

namespace Melmedex.Study.Services.Tasks.Modeling
{
    using Melmedex.Study.Tasks;

    public static class ModelingTaskHelper
    {
        public static bool TryGetModelingAnchor(Task task, out Anchor modeling)
        {
            modeling = null;
            return task?.ModelingAnchor != null && task.ModelingAnchor.TryBind(out modeling);
        }

        // Marks modified the task whose anchor edits the document, and publishes TaskModified.
        public static void SignalTaskModified(IFullContext context, DataReference documentReference)
        {
            var container = context.Project.FindContainer(DataContainerHelper.ASimKey);
            if (container == null)
            {
                return;
            }
            foreach (var task in container.GetDataObjectsByType<Task>())
            {
                if (!TryGetModelingAnchor(task, out var modeling) || !Equals(modeling.DocumentReference, documentReference))
                {
                    continue;
                }
                using (context.ContainerWriteLock(container.ContainerReference))
                {
                    task.ModifiedCount++;
                }
                var modified = new StandardEvent("TaskModified", "Task", nameof(ModelingTaskHelper));
                modified.AddData("Entity", task.GetDataReference());
                context.EventManager.PublishAndWait(modified);
            }
        }
    }
}
