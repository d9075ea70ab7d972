using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Core.Addins;
using Melmedex.Core.Commands;
using Melmedex.Core.Commands.Standard;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Events;
using Melmedex.Core.Persistence;
using Melmedex.Core.Preference;
using Melmedex.Core.Preference.Queries;
using Melmedex.Core.Scripting;
using Melmedex.Modeling.Core.Journaling;
using Melmedex.Modeling.Modeling.Schematic;
using Melmedex.Study.Core;
using Melmedex.Study.Services.Controls.Modeling;
using Melmedex.Study.Services.Tasks.Modeling;
using Melmedex.UI.Interfaces;
using Ans.Common.Utilities;

namespace Melmedex.Modeling.Core
{
    /// <summary>
    /// Applies the DoNotGenerateScriptFromType attribute to this add-in type.
    /// </summary>
    [DoNotGenerateScriptFromType]
    public class Addin : PersistableAddinBase, IDefineGui, IModelingHost
    {
        /// <summary>
        /// The resolve handler is hooked up in the static constructor so it is in place before any
        /// member touches SpaceClaim types.
        /// </summary>
        static Addin()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
            ResolveHelper.Initialize();
        }

        /// <summary>
        /// Resolves SpaceClaim user interop assembly (e.g. SpaceClaim.Api.V19.dll).
        /// </summary>
        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Probes the SpaceClaim directory for name.dll first and then name.exe; returning null
            // lets the runtime go on with its normal lookup failure.
            var assemblyName = new AssemblyName(args.Name);
            var dllName = $"{assemblyName.Name}.dll";
            var exeName = $"{assemblyName.Name}.exe";
            var scDirectory = GetSpaceClaimDirectory();
            string filePath = scDirectory == null ? null : Path.Combine(scDirectory, dllName);
            // File.Exists returns false for a null path, so a missing directory falls through to
            // return null.
            if (!File.Exists(filePath))
            {
                filePath = scDirectory == null ? null : Path.Combine(scDirectory, exeName);
                if (!File.Exists(filePath))
                {
                    return null;
                }
            }
            // A load failure is swallowed so that resolution reports not found instead of raising
            // inside the resolve event.
            try
            {
                if (filePath != null)
                {
                    return Assembly.LoadFrom(filePath);
                }
            }
            catch (Exception)
            {
                // Skip binding to SpaceClaim if it fails
            }
            return null;
        }

        static Addin _instance;

        /// <summary>
        /// Test Hook to get to the instance of the Modeling Addin outside of the GUI.
        /// </summary>
        public static Addin Instance { get { return _instance; } }

        private CommandRegistrar _commandRegistrar = null;

        // This context contains some methods that let us query host data.
        private IFullContext _callbackContext;

        static bool _modelingIsInitialized;
        static bool _journalingEnabled;

        /// <summary>
        /// Scripting API version loaded at first initialisation; OnScriptVersionChanged can change
        /// it before modeling starts.
        /// </summary>
        private uint _initializeApiVersion = 18;

        public Addin()
        {
            // A second add-in in the same process throws; Unload clears the instance so it can be
            // created again later.
            if (_instance != null)
            {
                // There should be a new addin for each persistent project and workbench session.
                throw new InvalidOperationException("only one Modeling Addin should be created");
            }
            _instance = this;

            // Handles events as microservices.
            new ModelingEventHandler();

            _journalingEnabled = Features.IsModelingJournalingEnabled();
        }

        private static string _scDirectory;
        /// <summary>
        /// The path is cached once found. SC_EXE_DIR wins over SC_EXE_FOLDER, and both win over the
        /// scdm folder under the install directory.
        /// </summary>
        private static string GetSpaceClaimDirectory()
        {
            if (string.IsNullOrEmpty(_scDirectory))
            {
                string installDirectory = Ans.Common.Utilities.PathHelper.InstallDirectory;
                installDirectory = Path.Combine(installDirectory, "scdm");
                string spaceClaimDirectory = Environment.GetEnvironmentVariable("SC_EXE_DIR");
                if (string.IsNullOrEmpty(spaceClaimDirectory))
                {
                    spaceClaimDirectory = Environment.GetEnvironmentVariable("SC_EXE_FOLDER");
                }
                if (!string.IsNullOrEmpty(spaceClaimDirectory))
                {
                    installDirectory = spaceClaimDirectory;
                }
                _scDirectory = installDirectory;
            }
            return _scDirectory;
        }

        public CommandRegistrar GetCommandRegistrar()
        {
            return _commandRegistrar;
        }

        public override void Load(AddinLoadContext context)
        {
            context.CommandManager.RegisterAllFromExecutingAssembly();

            // This object encapsulates the complexity of registering for modeling commands.
            _commandRegistrar = new CommandRegistrar();

            // Add Modeling initialization logic to the existing ProjectInitialization command.
            var modelingAdapter = new ModelingCommandAndQueryAdapter();
            var modelingCommandName = modelingAdapter.GetFullCommandName("InitializeModelingStaticContainer");
            var project = context.CommandManager.RootContext.Project;
            // Adds modeling container initialisation to project initialisation through its full
            // command name.
            project.RegisterProjectInitializationCommand(modelingCommandName);

            // Initialize modeling logic if project opens without GUI
            if (Features.IsInitializeOnStartupEnabled())
            {
                InitializeModelingIfNecessary(context.CommandManager.RootContext);
            }
        }

        public override void Unload(AddinUnloadContext context)
        {
            context.CommandManager.UnregisterAllFromAssembly(Assembly.GetExecutingAssembly());

            // Handlers are only added in InitializeModelingIfNecessary, so they are only removed
            // when that ran; this must stay in step with that subscription list.
            if (_modelingIsInitialized)
            {
                // Stop listening to modeling events.
                var framework = FrameworkEvents.Instance;
                framework.ProjectUnitSystemChanged -= OnProjectUnitSystemChanged;
                CurrentContext.AsQueryContext.Session.PreferenceManager.GetPreferenceEventSource("NumberOfSignificantDigits").PreferenceValueChanged -= OnNumberOfSignificantDigitsChanged;
                CurrentContext.AsQueryContext.Session.PreferenceManager.GetPreferenceEventSource("AIM.Theme").PreferenceValueChanged -= OnChangeAIMTheme;
                SpaceClaim.FullEmbedding.ReturnToAim -= FullEmbedding_ReturnToAim;
                SpaceClaim.FullEmbedding.GeometryModelChanged -= OnGeometryModelChanged;
            }

            _instance = null;
        }


        #region EventObserverAddin

        public override void Clear(PersistenceContext context, PersistenceScope scope)
        {
        }

        public override IDataContainer CreateContainer(string typeToCreate)
        {
            return ModelingContainerHelper.CreateContainer();
        }

        public override void Load(IStorageObjectReader storage, PersistenceContext context, PersistenceScope scope)
        {
        }

        public override void OnContainerLoad(IDataContainer container, DataContainerReference reference, PersistenceContext context)
        {
            // Gives the loaded container the fixed key used by ModelingContainerHelper to find it
            // again.
            context.ReKeyContainer(reference, ModelingContainerHelper.MagicKey);
            if (string.IsNullOrEmpty(context.Project.GetUniqueSystemDirectoryName(reference)))
            {
                context.Project.SetUniqueSystemDirectoryName(reference, "Modeling");
            }
        }

        public override void Save(IStorageObjectWriter storage, PersistenceContext context, PersistenceScope scope)
        {
        }

        public override PersistenceScope GetContainerPersistenceScope(string containerType)
        {
            return PersistenceScope.Project;
        }

        #endregion EventObserverAddin

        public void Load(GuiDefineContext context)
        {
            // The constructor keeps the instance in a static field.
            new ViewManager();
        }

        /// <summary>
        /// Indicates whether modeling has been initialized.
        /// </summary>
        public static bool ModelingIsInitialized { get { return _modelingIsInitialized; } }

        /// <summary>
        /// The command context object used to trigger this command is stored for this add-in
        /// to make queries about the system and the project. This is easier than designing a
        /// dependency on the add-in for implementation of queries. Other implementations that 
        /// need to query and don't have the application context objects may explicitly make 
        /// the query or take a look at the architecture of that lesser context object to see if
        /// it provides the query method needed.
        /// </summary>
        /// <param name="context">Context triggering the command invocation.</param>
        internal void StaticInitialization(IFullContext context)
        {
            _callbackContext = context;
        }

        /// <summary>
        /// Embedded geometry session was closed and changes were pushed to descriptive session. Notify SpaceClaim to start closing the
        /// embedded geometry session and returning to the single parent host session to finish the transition. This does not involve
        /// unloading the embedded host or cleaning up, it is a transition back to the host.
        /// </summary>
        internal static void PublishFinishedEditingEvent()
        {
            CurrentContext.EventManager.PublishAndWait(new StandardEvent(Constants.EventNames.FinishedEditing, Constants.EventTopics.Geometry, ModelingView.ViewName));
        }

        /// <summary>
        /// Initialize the modeling addin.
        /// </summary>
        public void InitializeModelingIfNecessary()
        {
            InitializeModelingIfNecessary(_callbackContext);
        }

        public void InitializeModelingIfNecessary(IProtectedContext context)
        {
            // Runs at most once per process, because the flag is static and is never reset here.
            if (_modelingIsInitialized)
            {
                // Modeling is already initialized
                return;
            }

            // When the engine reports it cannot initialise yet, this returns quietly and a later
            // call tries again.
            if(!ModelingAPI.IsValidForInitialization())
            {
                return;
            }

            //Setting up path such that all Dlls are available in the registry path during runtime.
            string installDirectory = GetSpaceClaimDirectory();

            string pathVariable = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
            // Prepends the SpaceClaim directory to the process PATH so native libraries load from
            // there; each successful initialisation adds it once.
            Environment.SetEnvironmentVariable("PATH", installDirectory + Path.PathSeparator + pathVariable, EnvironmentVariableTarget.Process);

            string preferredLanguage = GetPreferredLanguageQuery.InvokeAndWait(context);
            ModelingAPI.InitializeModeling(preferredLanguage, this);

            // Listen to modeling events.
            var framework = FrameworkEvents.Instance;
            framework.ProjectUnitSystemChanged += OnProjectUnitSystemChanged;
            CurrentContext.AsQueryContext.Session.PreferenceManager.GetPreferenceEventSource("NumberOfSignificantDigits").PreferenceValueChanged += OnNumberOfSignificantDigitsChanged;
            CurrentContext.AsQueryContext.Session.PreferenceManager.GetPreferenceEventSource("AIM.Theme").PreferenceValueChanged += OnChangeAIMTheme;
            SpaceClaim.FullEmbedding.ReturnToAim += FullEmbedding_ReturnToAim;
            SpaceClaim.FullEmbedding.GeometryModelChanged += OnGeometryModelChanged;

            // Set before the sync steps below, so they and any events they raise see modeling as
            // initialised.
            _modelingIsInitialized = true;

            SynchronizeModelingUnits(context);
            SynchronizeBackgroundColor(context);
            InitializeModelingScripting();
        }

        internal void InitializeModelingScripting()
        {
            if (!Features.IsModelingScriptingEnabled())
            {
                return;
            }

            // Uses the version from any script version change that came in before initialisation.
            LoadModelingScriptingModule(_initializeApiVersion);
        }

        internal void LoadModelingScriptingModule(uint version)
        {
            string installDirectory = GetSpaceClaimDirectory();
            string scriptingSubDirectory = Path.Combine(installDirectory, "Scripting");

            // Each script runs only if it exists for that version: the module first, then the
            // types, then the utilities.
            string loadAPIModuleFile = Path.Combine(scriptingSubDirectory, $"LoadSCDMAPIModuleV{version}.py");
            if (File.Exists(loadAPIModuleFile))
            {
                ScriptingEngineFactory.ExecuteFileOnStartup(loadAPIModuleFile);
            }

            string loadAPITypesFile = Path.Combine(scriptingSubDirectory, $"LoadSCDMAPITypesV{version}.py");
            if (File.Exists(loadAPITypesFile))
            {
                ScriptingEngineFactory.ExecuteFileOnStartup(loadAPITypesFile);
            }

            string loadApiUtilitiesResolverFile = Path.Combine(scriptingSubDirectory, $"LoadSCDMAPIUtilitiesV{version}.py");
            if (File.Exists(loadApiUtilitiesResolverFile))
            {
                ScriptingEngineFactory.ExecuteFileOnStartup(loadApiUtilitiesResolverFile);
            }
        }

        internal void UnloadModelingScriptingModule(uint version)
        {
            string installDirectory = GetSpaceClaimDirectory();
            string scriptingSubDirectory = Path.Combine(installDirectory, "Scripting");

            // Unload has no module script; only the types and utilities scripts are run.
            string unloadTypesFile = Path.Combine(scriptingSubDirectory, $"UnloadSCDMAPITypesV{version}.py");
            if (File.Exists(unloadTypesFile))
            {
                ScriptingEngineFactory.ExecuteFileOnStartup(unloadTypesFile);
            }

            string unloadApiUtilitiesResolverFile = Path.Combine(scriptingSubDirectory, $"UnloadSCDMAPIUtilitiesV{version}.py");
            if (File.Exists(unloadApiUtilitiesResolverFile))
            {
                ScriptingEngineFactory.ExecuteFileOnStartup(unloadApiUtilitiesResolverFile);
            }
        }

        internal void SynchronizeModelingUnits()
        {
            SynchronizeModelingUnits(_callbackContext);
        }

        internal void SynchronizeModelingUnits(IProtectedContext context)
        {
            var unitSystemCommand = "Modeling.SynchronizeUnits";
            context.InvokeWithValidArgs(unitSystemCommand, new ArgumentDictionary()).Wait();
        }

        internal void SynchronizeBackgroundColor(IProtectedContext context)
        {
            var requestBackgroundColorCommand = "Modeling.SynchronizeBackgroundColor";
            context.InvokeWithValidArgs(requestBackgroundColorCommand, new ArgumentDictionary()).Wait();
        }

        internal void OnScriptVersionChanged(Version fromVersion, Version toVersion)
        {
            if (!Features.IsModelingScriptingEnabled())
            {
                return;
            }

            uint fromApiVersion = GetApiVersionFromFrameworkScriptVersion(fromVersion);
            uint toApiVersion = GetApiVersionFromFrameworkScriptVersion(toVersion);

            // Before initialisation only the target version is remembered, and it is loaded later
            // by InitializeModelingScripting.
            if (!_modelingIsInitialized)
            {
                // Example: a change to script version 19.3 or higher sets version 18 here, so
                // LoadSCDMAPIModuleV18.py is loaded at initialisation.
                _initializeApiVersion = toApiVersion;  
                return;
            }

            UnloadModelingScriptingModule(fromApiVersion);
            LoadModelingScriptingModule(toApiVersion);
        }

        #region IModelingHost

        public string AimJournalFilename { get; set; }

        public bool InsertScriptText(string filename, string script)
        {
            // The host environment determines where journaling output of the
            // script's execution (while editing the script) gets stored by
            // setting the filename property.
            if (_journalingEnabled)
            {
                // PretendToInvoke below works only in a write context; outside one, nothing is
                // written and false is returned.
                if (!CurrentContext.IsWriteContext)
                {
                    return false;
                }
                // Overwrite journal file for every command mimicking journal generation of AIM.
                StreamWriter scriptFile = new StreamWriter(filename, false);
                scriptFile.WriteLine(script);
                scriptFile.Close();

                // pretendToInvoke the journal file.
                // Note: this method is only supported in write commands. 
                RunScriptCommand journalCommand = new RunScriptCommand();
                journalCommand.FilePath = filename;
                CurrentContext.AsWriteContext.PretendToInvoke(journalCommand);

                Trace.Write("\nModeling Script Generated:");
                Trace.Write("-----------------------------");
                Trace.Write(script);
                Trace.Write("-----------------------------\n");
            }

            // Returns whether journaling is enabled, which the engine reads to learn whether the
            // host took the script.
            return _journalingEnabled;
        }

        #endregion

        private void FullEmbedding_ReturnToAim(object sender, EventArgs e)
        {
            PublishFinishedEditingEvent();
        }

        private void OnGeometryModelChanged(object sender, EventArgs eventArgs)
        {
            // Event handlers run outside a command, so the stored context is made current before
            // the project is queried.
            using (CurrentContext.Use(_callbackContext))
            {
                var documentRef = ProjectSchematicModelingHelper.GetActiveDocumentReference(_callbackContext, ModelingContainerHelper.GetContainer());
                if (documentRef == null)
                {
                    // Not a modeling task.
                    return;
                }

                ModelingTaskHelper.SignalTaskModified(_callbackContext, documentRef);
            }
        }

        private void OnProjectUnitSystemChanged(object sender, FrameworkEventArgs e)
        {
            if (e.Context == null)
            {
                // Unit system wasn't actually changed
                return;
            }

            // Update the unit format for modeling documents only if project has a modeling task
            if (DataContainerHelper.GetASimDataContainer() != null)
            {
                // A scope changed event is fired only when an ASim data container exists; the
                // units are synced either way.
                CurrentContext.EventManager.FireScopeChanged(GetType(), System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            SynchronizeModelingUnits(e.Context);
        }

        private void OnNumberOfSignificantDigitsChanged(object sender, PreferenceValueChangedEventArgs e)
        {
            SynchronizeModelingUnits(e.CommandContext);
        }

        private void OnChangeAIMTheme(object sender, PreferenceValueChangedEventArgs args)
        {
            SynchronizeBackgroundColor(args.CommandContext);
        }

        private uint GetApiVersionFromFrameworkScriptVersion(Version scriptVersion)
        {
            // Example: 19.3 or higher maps to 18, 18.2 up to below 19.3 maps to 17, and anything
            // older maps to 16.
            if (scriptVersion >= new Version(19, 3))
            {
                return 18;
            }
            if (scriptVersion >= new Version(18, 2))
            {
                return 17;
            }
            return 16;
        }
    }
}
