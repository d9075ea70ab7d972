using System;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.Events;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Study.Services.Controls.Modeling;
using Melmedex.UI.Toolkit.WindowManager;
using Melmedex.UI;
using Melmedex.UI.Views;
using Melmedex.UI.Workspaces;
using Melmedex.Study.Tasks;
using Melmedex.Modeling.Core.Journaling;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Services.Tasks.Modeling;
using Melmedex.UI.Interfaces;

namespace Melmedex.Modeling.Core
{
    /// <summary>
    /// Responsible for creating the various GUI management constructs relevant to the Modeling experience in AIM.
    /// </summary>
    public class ViewManager : IEventObserver, IEventFilter, IDisposable
    {
        #region internal

        /// <summary>
        /// Holds the one live instance; the constructor throws if it is already set, and Dispose
        /// clears it so a new ViewManager can be created.
        /// </summary>
        private static ViewManager _viewManager = null;

        // Keep this aligned with what is expected from Project Schematic, Design Exploration, and AIM Framework.
        private const string ASimWorkspaceName = "ASim";
        /// <summary>
        /// Key used to read the Workspace object out of the workspace created and about to close
        /// events.
        /// </summary>
        private const string WorkspaceDataKey = "Workspace";

        // Keep this aligned with other addins.
        private const string ModelingName = "Modeling";
        public const string PSViewName = "ProjectSchematic";
        #endregion internal

        private Workspace _workspace;
        private ModelingView _modelingView;
        /// <summary>
        /// Always true as written, so the study layout branch runs and the separate tab and layout
        /// code in CreateModelingTabAndLayout is not reached from here.
        /// </summary>
        private readonly bool _useStudyTab = true; // true - If Modeling view is added into study tab, else false

        /// <summary>
        /// ViewManager is instantiated by the Modeling Addin as part of the framework GUI load service methods. When using
        /// the GUI or interactive mode of AIM, CreateModelingView is invoked by the Modeling Addin's AddInEnvironment's GUI load
        /// never to be called again.
        /// </summary>
        public ViewManager()
        {
            // Subscribe for workspace events.
            UIManager.Instance.EventManager.Subscribe(this, this);

            // The check comes after the event subscription, so a second construction throws yet
            // has already subscribed itself to workspace events.
            if (_viewManager != null)
            {
                throw new Exception("A ViewManager already exists and we cannot create another.");
            }

            _viewManager = this;
        }

        /// <summary>
        /// Invoked when the user initiates the Modeling workspace via the toolbar or menu option.
        /// It is invoked by the ASim workspace create event (see Receive).
        /// </summary>
        public void CreateModelingView()
        {
            // The workspace is only set by the WorkspaceCreated handler in Receive, so calling
            // this earlier throws.
            if (_workspace == null)
            {
                throw new InvalidOperationException("The AIM workspace must have been previously created as a part of the GUI load to add the modeling view.");
            }

            // Makes repeat calls harmless; Receive and ActivateModelingView may both ask for the
            // view.
            if (_modelingView != null)
            {
                return;  // already created
            }

            string modelingLayoutName;

            // The study layout is looked up by the enum member name, so its registered name must
            // match ViewCategory.AnalysisSolution exactly.
            if (_useStudyTab)
            {
                // Get the layout used by the study.
                modelingLayoutName = Enum.GetName(typeof(ViewCategory), ViewCategory.AnalysisSolution);
            }
            else
            {
                // Make our own tab and layout.
                CreateModelingTabAndLayout();
                modelingLayoutName = ModelingName;
            }

            _modelingView = new ModelingView();
            // Registers the view at origin 0,0 with an initial size of 1024 by 768 inside the
            // chosen layout.
            _workspace.RegisterCustomerView(modelingLayoutName, _modelingView, new Melmedex.UI.Toolkit.Drawing.Point(0, 0), new Melmedex.UI.Toolkit.Drawing.Size(1024, 768), false);
        }

        /// <summary>
        /// Builds a dedicated Modeling pane, tab and layout, used only when the view is not placed
        /// in the study tab.
        /// </summary>
        private void CreateModelingTabAndLayout()
        {
            // Create blank IPane. 
            Pane modelingPane = _workspace.PanesBuilder.CreateCustomerPane(_workspace, ModelingName);
            modelingPane.AlwaysOnTop = true;
            modelingPane.ShowHeader = false;

            // Add a tab to the top-left corner of the Utility Area (the tree view area).
            var tabContextView = _workspace.GetView("TabContext") as TabContextView;
            // When no TabContext view exists, no tab or layout is made, although the pane above
            // has already been created.
            if (tabContextView != null)
            {
                // Get first tab context available (should be Explorer).
                var explorerTabContext = tabContextView.Tabs.FirstOrDefault();

                // Use the same icon as the workspace (we need some icon for the tab to show).
                var icon = explorerTabContext == null ? new Melmedex.UI.Toolkit.Image(10, 10) : explorerTabContext.Icon;

                // Create also a new tab named 'ModelingName' and associate it to the 'modelingLayout'.
                ModelingTabContext modelingTabContext = new ModelingTabContext(ModelingName, ModelingName, null, icon)
                {
                    // Here we set the 'Owner' to link the newly create tabPage to the same add-in that created it. 
                    Owner = ModelingName,

                    // Source points to the Xml file that defines the content of this tab. We use null to leave it empty.
                    Source = null
                };

                // Build the layout.
                _workspace.PanesBuilder.CreateNewLayout(ModelingName, modelingPane);

                // Add tab.
                TabContext tabContext = tabContextView.Add(modelingTabContext);

                // Update layout to the one we have created.
                tabContext.AssociatedLayout = ModelingName;
            }
        }

        /// <summary>
        /// Only events accepted by IsMatch arrive here, so the name checks below cover the same set
        /// of events.
        /// </summary>
        public void Receive(IEvent eventInformation)
        {
            if (eventInformation.Name == "WorkspaceCreated")
            {
                Workspace workspace = eventInformation.GetData(WorkspaceDataKey) as Workspace;
                // Other workspaces raise the same events; only the ASim workspace is tracked.
                if (workspace != null && workspace.Name == ASimWorkspaceName)
                {
                    _workspace = workspace;

                    // The view is made here only when initialise on startup is enabled; otherwise
                    // it is made lazily on the first modeling command.
                    if (Features.IsInitializeOnStartupEnabled() && _useStudyTab)
                    {
                        CreateModelingView();
                    }
                }
            }
            else if (eventInformation.Name == "WorkspaceAboutToClose")
            {
                Workspace workspace = eventInformation.GetData(WorkspaceDataKey) as Workspace;
                // Resources are released only when modeling was started, since there is nothing to
                // release otherwise.
                if (workspace != null && workspace.Name == ASimWorkspaceName && Addin.ModelingIsInitialized)
                {
                    ModelingAPI.ReleaseResources();
                }
            }
            else if (eventInformation.Name == "ModelingCommand")
            {
                // A new executor is built for each command event; it decides from the event
                // whether the command can run.
                CommandExecutor executor = new CommandExecutor();
                if (executor.CanExecuteCommand(eventInformation))
                {
                    // By design make sure the addin and modeling are initialized (in framework code 'Receive' method also request initialization of modeling).
                    Addin.Instance.InitializeModelingIfNecessary();
                    // Modeling must be initialised before the view exists and the command runs, so
                    // this order matters; the workspace check avoids the throw in
                    // CreateModelingView.
                    if ((_modelingView == null) && _useStudyTab && _workspace != null)
                    {
                        CreateModelingView();
                    }
                    executor.ExecuteCommand(eventInformation);
                }
            }
            else if (eventInformation is UISelectionEvent || eventInformation.Name == "Selection Changed")
            {
                // Both UISelectionEvent instances and events named Selection Changed land here,
                // but the handler acts only on a UISelectionEvent that also carries that name.
                HandleSelectionChangedEvent(eventInformation);
            }
            else if (eventInformation.Name == "EntitiesCreated")
            {
                StandardEvent standardEvent = eventInformation as StandardEvent;
                if (standardEvent != null)
                {
                    // The cast throws if the Entities data is not a DataReferenceSet, and
                    // iterating throws if it is null.
                    var dataRefSet = (DataReferenceSet)standardEvent.GetData("Entities");
                    foreach (var dataRef in dataRefSet)
                    {
                        // Only newly created tasks have their modeling document's display name
                        // synced.
                        if (dataRef.Type == typeof(Task).Name)
                            UpdateDocumentDisplayNameFromTask(dataRef);
                    }  
                }               
            }
            else if (eventInformation.Name == "EntityModified")
            {
                StandardEvent standardEvent = eventInformation as StandardEvent;
                if (standardEvent != null)
                {
                    var properties = (System.Collections.ObjectModel.ReadOnlyCollection<string>)standardEvent.GetData("Properties");
                    // Reacts only when the task's display text changed, so other property edits do
                    // not rename documents.
                    if (properties != null && properties.Contains("DisplayText"))
                    {
                        var dataRef = (DataReference)standardEvent.GetData("Entity");
                        UpdateDocumentDisplayNameFromTask(dataRef);
                    }  
                }
            }
            else if (eventInformation.Name == "ProjectReplaced")
            {
                // Reset modeling
                if (Addin.ModelingIsInitialized)
                    ModelingAPI.ResetModeling();

                // A replaced project may contain modeling documents, so modeling is initialised
                // again only when the new container holds one.
                InitializeModelingIfContainerHasModelingTask();
            }
        }

        private void HandleSelectionChangedEvent(IEvent eventInformation)
        {
            UISelectionEvent selectionEvent = eventInformation as UISelectionEvent;
            // Plain events named Selection Changed fail this cast and are ignored.
            if (selectionEvent == null || selectionEvent.Name != "Selection Changed")
            {
                return;
            }

            var items = selectionEvent.GetSelection<DataReference>().Items;

            DocumentObject documentObject = null;
            // Any short-circuits on the first item that was added and binds to a DocumentObject;
            // only that document is activated.
            if (items.Any(item => selectionEvent.GetChange(item) == UISelectionChange.Added && item.TryBind(out documentObject)))
            {
                ActivateModelingView(documentObject);
            }
        }

        public bool IsMatch(IEvent eventInformation)
        {
            // Workspace events are filtered to the ASim workspace here, so Receive never sees
            // other workspaces.
            if (eventInformation.Name == "WorkspaceCreated" ||
                 eventInformation.Name == "WorkspaceAboutToClose")
            {
                Workspace workspace = eventInformation.GetData(WorkspaceDataKey) as Workspace;
                if (workspace == null)
                {
                    return false;
                }
                return workspace.Name == ASimWorkspaceName;
            }

            return eventInformation.Name == "ModelingCommand" ||
                    eventInformation is UISelectionEvent ||
                    eventInformation.Name == "Selection Changed" || 
                    eventInformation.Name == "EntitiesCreated" ||
                    eventInformation.Name == "EntityModified" ||
                    eventInformation.Name == "ProjectReplaced";
        }

        /// <summary>
        /// Keep Document name in sync with Task name
        /// </summary>
        /// <param name="entity"></param>
        private void UpdateDocumentDisplayNameFromTask(DataReference entity)
        {
            Task task;
            // Entities that are not tasks fail to bind and are ignored.
            if (entity.TryBind(out task))
            {
                Melmedex.Study.Services.Controls.Modeling.Modeling modeling;
                // Only tasks anchored to a modeling control have a document to rename.
                if (ModelingTaskHelper.TryGetModelingAnchor(task, out modeling))
                {
                    // Document Name is not same as Document Id. Document Id may contain special characters that should not be shown to end user.
                    ModelingAPICommandWrappers.SetDocumentDisplayName(modeling, task.DisplayText);
                }   
            }
        }

        /// <summary>
        /// A null document skips the switch but still shows the current active document window.
        /// </summary>
        private void ActivateModelingView(DocumentObject documentObject)
        {
            // Switch to the corresponding modeling document.
            if (documentObject != null)
            {
                ModelingAPI.SetActiveDocument(documentObject.DocumentId, documentObject.ActivatedMode);
            }

            // Only the separate tab layout needs the view made on demand and the Modeling layout
            // activated.
            if (!_useStudyTab)
            {
                if (_modelingView == null)
                {
                    CreateModelingView();
                }

                ModelingAPI.ShowActiveDocWindow(); // unhide if hidden

                // Switch to the modeling tab.
                Workspace.ActivateLayout(ModelingName, string.Empty);
            }
            else
            {
                // In study tab mode the view is made on startup or on the first modeling command;
                // a selection before either makes it here.
                if (_modelingView == null)
                {
                    CreateModelingView();
                }

                ModelingAPI.ShowActiveDocWindow();
                // After switching tab, window may have zero height and width, which causes command execution to fail, thus update the window
                _modelingView.GraphicsWindow.UpdateWindow();
            }

        }

        /// <summary>
        /// Reads DocumentId from the project under a container read lock, rather than from the
        /// object's own property.
        /// </summary>
        private void SwitchActiveDocument(DocumentObject documentObject)
        {
            DataReference dataReference = documentObject.GetDataReference();
            using (CurrentContext.AsQueryContext.ContainerReadLock(dataReference.Container))
            {
                string documentId =
                    CurrentContext.AsQueryContext.Project.GetProperty(dataReference, "DocumentId") as string;

                ModelingAPI.SetActiveDocument(documentId, documentObject.ActivatedMode);
            }
        }

        /// <summary>
        /// Project load occurs when ModelingIsInitialized is false. But if project has no modeling objects, no need to initialize modeling.
        /// </summary>
        private void InitializeModelingIfContainerHasModelingTask()
        {
            DataObjectContainer container;
            // Initialisation is skipped when there is no container or the container holds no
            // DocumentObject.
            if (ModelingContainerHelper.TryGetContainer(out container) &&
                container.GetDataObjectsByType<DocumentObject>().Any())
            {
                Addin.Instance.InitializeModelingIfNecessary();
            }
        }

        /// <summary>
        /// Dispose of the view manager.
        /// </summary>
        public void Dispose()
        {
            // The event subscription made in the constructor ends with the instance.
            UIManager.Instance.EventManager.Unsubscribe(this);
            _viewManager = null;
        }
    }
}
