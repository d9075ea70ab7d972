/*
 * Wraps an embedded geometry editor behind one static facade, so the host application can start
 * and stop it, open, save, duplicate and close documents, set units, precision and theme, and push
 * parameter changes. Every public member except PublishDiscoveryPhysicsDataToModel first calls
 * IsBatchMode, and in batch mode it returns an empty or default result without reaching the
 * editor. Documents are held in a DocumentTracker keyed by string ids, and one of them is kept in
 * _activeDocument. InitializeModeling must run before any member that uses the tracker, because
 * the tracker is created there. PublishDiscoveryPhysicsDataToModel unpacks a saved document's
 * results database and converts each solution into physics data and material definitions on the
 * output model.
 */
using Melmedex.Common.Interop.DSPartMgr;
using Melmedex.Core.Commands;

using Melmedex.Core.Locale;
using Melmedex.Core.Messaging;
using Melmedex.Core.Units;
using Melmedex.Modeling.Core.Wrappers;
using Melmedex.Study.Core;
using Melmedex.Study.Core.CfgMgmt.Contracts;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.Common.Geometry.ImportSynchronization;
using Melmedex.Study.Core.Common.Import;
using Melmedex.Study.Core.Common.Referencing;
using Melmedex.Study.Core.PartManagement.Contracts;
using Melmedex.Study.Core.PartManagement.Logic;
using Melmedex.Study.Core.ReferenceManager.Contracts;
using Melmedex.Study.Services.Controls.Modeling;
using Melmedex.Utilities.Process;

using MelmedexModelingInterfaces;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

using SpaceClaim;

using Trace = System.Diagnostics.Trace;


namespace Melmedex.Modeling.Core
{
    /// <summary>
    /// All state is static, so one editor session and one set of tracked documents exist per
    /// process.
    /// </summary>
    public static class ModelingAPI
    {
        /// <summary>
        /// The document that window, solution-settings and id queries act on. It is set by
        /// CreateNewDocument and OpenDocument when asked, and by SaveDocument, DuplicateDocument
        /// and SetActiveDocument. ResetModeling clears it.
        /// </summary>
        static IDocument _activeDocument;
        /// <summary>
        /// Maps string ids to open documents. It stays null until InitializeModeling runs, so
        /// tracker-based calls made before then will fail.
        /// </summary>
        static DocumentTracker _documentTracker;
        /// <summary>
        /// Captured at initialization, so that ReleaseResources calls OkToClose only when the
        /// script editor was turned on.
        /// </summary>
        static bool _isScriptingEnabled;
        /// <summary>
        /// Null until IsBatchMode first runs. After that it holds the cached answer for the life of
        /// the process.
        /// </summary>
        static bool? _isBatchMode;

        #region Core Operations

        /// <summary>
        /// Returns false without starting anything in batch mode. Otherwise it starts the editor
        /// with the feature-selected incubators and beams-in-assembly turned off, then sets the
        /// mapped locale, and only then creates the document tracker. The script-editor visibility
        /// is set before Start, so the editor starts with that setting already in place.
        /// </summary>
        public static bool InitializeModeling(string locale, IModelingHost modelingHost)
        {
            if (IsBatchMode(true))
            {
                return false;
            }

            _isScriptingEnabled = Features.IsModelingScriptingEnabled();
            FullEmbedding.ShowScriptEditor = _isScriptingEnabled;

            var incubators = GetEnabledIncubators();
            var host = new FullEmbeddingHost(modelingHost);
            bool beamsInAssembly = false;

            FullEmbedding.Start(incubators, host, beamsInAssembly);
            FullEmbedding.SetLocale(GetMappedLocale(locale));

            _documentTracker = new DocumentTracker();
            return true;
        }

        /// <summary>
        /// Passes false to IsBatchMode, so a batch-mode check made before initialization returns
        /// false quietly instead of posting the batch-mode warning.
        /// </summary>
        public static bool IsValidForInitialization()
        {
            if (IsBatchMode(false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The null check lets this run even if InitializeModeling never created the tracker.
        /// Clearing the tracker and the active document does not close any editor windows.
        /// </summary>
        public static void ResetModeling()
        {
            if (IsBatchMode(true))
            {
                return;
            }

            if (_documentTracker != null)
            {
                _documentTracker.Clear();
            }
            _activeDocument = null;
        }

        #endregion

        #region Document Unit Handling

        /// <summary>
        /// The unit string goes through GetLengthTypeFromString first, so the editor judges the
        /// mapped unit, not the string. For example, "km" is checked as meters.
        /// </summary>
        public static bool IsValidLengthUnitChange(string lengthUnit)
        {
            if (IsBatchMode(true))
            {
                return false;
            }

            var desiredLengthUnit = GetLengthTypeFromString(lengthUnit);
            return FullEmbedding.IsValidLengthUnitChange(desiredLengthUnit);
        }

        /// <summary>
        /// Unsupported metric units ("km", "dm") fall back to meters, and unsupported imperial ones
        /// ("mi", "yd") to feet, without any error here. NotifyUserOfUnsupportedLengthUnit is the
        /// separate call that reports that fallback to the user.
        /// </summary>
        public static void SetDocumentLengthUnit(string lengthUnit)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var desiredLengthUnit = GetLengthTypeFromString(lengthUnit);
            FullEmbedding.SetLengthUnit(desiredLengthUnit);
        }

        public static void SetPrecision(int precision)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            FullEmbedding.SetPrecision(precision);
        }

        /// <summary>
        /// A theme name other than "White", "Light" or "Dark" yields a default-constructed Color
        /// from GetRGBFromTheme, and that value is passed on unchanged.
        /// </summary>
        public static void SynchronizeBackgroundColor(string theme)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var color = GetRGBFromTheme(theme);
            FullEmbedding.SetBackGroundColor(color);
        }

        /// <summary>
        /// Only reports a fallback and does not change the unit itself. For "km" or "dm", and for
        /// "mi" or "yd", it throws a user-readable exception whose text names the default unit that
        /// GetLengthTypeFromString substitutes. Every other unit returns without effect.
        /// Comparisons are exact and case-sensitive.
        /// </summary>
        public static void NotifyUserOfUnsupportedLengthUnit(string lengthUnit)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            if (lengthUnit.Equals("km") || lengthUnit.Equals("dm"))
            {
                throw new UserReadableFailureException(
                    Message.Format("Error Setting Geometry Length Unit: The selected Metric length unit is not supported by the geometry editor. The geometry editor length unit has been set to the default \"meter\" Metric length unit."));
            }
            else if (lengthUnit.Equals("mi") || lengthUnit.Equals("yd"))
            {
                throw new UserReadableFailureException(
                    Message.Format("Error Setting Geometry Length Unit: The selected Imperial length unit is not supported by the geometry editor. The geometry editor length unit has been set to the default \"feet\" Imperial length unit."));
            }
        }

        /// <summary>
        /// Only the exact string "degree" selects degrees. Null, empty, "radian" and any
        /// unrecognised string all leave the initial radians value.
        /// </summary>
        public static void SetDocumentAngleUnit(string angleUnit)
        {
            if (IsBatchMode(true))
            {
                return;
            }
            AngularUnits angularUnits = AngularUnits.Radians;
            if (string.IsNullOrEmpty(angleUnit))
            {
                angularUnits = AngularUnits.Radians;
            }
            else
            {
                switch (angleUnit)
                {
                    case "degree":
                        angularUnits = AngularUnits.Degrees;
                        break;
                    case "radian":
                        angularUnits = AngularUnits.Radians;
                        break;
                }
            }
            FullEmbedding.SetAngleUnit(angularUnits);
        }

        #endregion

        #region Document Management

        /// <summary>
        /// The new document is tracked even when it is not made active. The returned string is the
        /// tracker id that later calls must pass.
        /// </summary>
        public static string CreateNewDocument(bool bSetActive)
        {
            if (IsBatchMode(true))
            {
                return string.Empty;
            }

            var doc = FullEmbedding.CreateEmptyDocument();

            if (bSetActive)
            {
                _activeDocument = doc;
            }

            return _documentTracker.Add(doc);
        }

        /// <summary>
        /// Messages from the open are published before the null check, so the user sees the
        /// editor's errors even when the open fails.
        /// </summary>
        public static string OpenDocument(string filePath, bool bSetActive)
        {
            if (IsBatchMode(true))
            {
                return string.Empty;
            }

            var openResults = FullEmbedding.OpenFile(filePath);
            var doc = openResults.Document;
            PostMessages(openResults);

            // A failed open leaves the active document as it was.
            if (bSetActive && doc != null)
            {
                _activeDocument = doc;
            }

            // A null document means the open failed. It is reported by throwing, so no id is
            // returned and nothing is added to the tracker.
            if (doc == null)
            {
                throw new UserReadableFailureException(Message.Format("Import of {0} failed", filePath));
            }

            return _documentTracker.Add(doc);
        }

        /// <summary>
        /// There is no batch-mode guard here. The method returns quietly when the path is not a
        /// readable .scdoc holding a results database. Otherwise it records the extraction folder
        /// for later deletion, opens the solution database, and appends one IndividualPhysicsData
        /// per solution to the output model. It then adds any materials not already present by
        /// name. CompleteLiveTransfer runs in the finally block whether conversion succeeds or
        /// throws. Solution settings and domains are read from _activeDocument, so the transferred
        /// document must be the active one.
        /// </summary>
        public static void PublishDiscoveryPhysicsDataToModel(Melmedex.Study.Services.Controls.Modeling.Modeling modelingAnchor, string importedFilePathBeforeClearing)
        {
            var model = modelingAnchor.OutputModel;
            string roadHouseFolderName = ExtractAndReturnRoadHouseFolder(importedFilePathBeforeClearing);
            if (roadHouseFolderName == null || !Directory.Exists(roadHouseFolderName))
            {
                return;
            }

            // The stored path is the GUID extraction directory, not the database folder, so the
            // whole unpacked archive can be removed later.
            model.PhysicsOutput.TempDirectory = GetTempDirToDelete(roadHouseFolderName);

            string solutionDefinitionDbFileName = Path.Combine(roadHouseFolderName, "SolutionDefinition.db");
            using (var repositoryContext = new ApolloSolutionDefinitionManaged.SolutionDefinitionRepositoryContext(solutionDefinitionDbFileName))
            {
                try
                {
                    var solutionItemRepo = repositoryContext.SolutionItemRepo;
                    var solutionRepo = repositoryContext.SolutionRepo;
                    var locationRepo = repositoryContext.LocationRepo;
                    var timeManager = repositoryContext.TimeManager;

                    var solutions = solutionRepo.GetAllSolutions();
                    foreach (ApolloSolutionDefinitionManaged.SolutionWrapper solutionWrapper in solutions)
                    {
                        var solutionId = solutionRepo.GetId(solutionWrapper);
                        var newPhysicsData = new IndividualPhysicsData();
                        newPhysicsData.SolutionName = solutionWrapper.Name;

                        bool hasTimeDependentData = false;
                        // An end time below double.MaxValue counts as a real end time. It is
                        // stored and marks the solution as time dependent, while MaxValue leaves
                        // the end time unset.
                        double solutionEndTime = FullEmbedding.GetSolutionSettings(_activeDocument, solutionId).SolverEndTime;
                        if (solutionEndTime < double.MaxValue)
                        {
                            newPhysicsData.SolutionEndTime = solutionEndTime;
                            hasTimeDependentData = true;
                        }

                        var solutionItems = solutionItemRepo.GetSolutionItems(solutionWrapper);

                        // Only the first item with time/definition pairs is needed. The loop
                        // breaks there, because one is enough to make the whole solution time
                        // varying.
                        bool isTimeVarying = false;
                        foreach (var item in solutionItems)
                        {
                            if (LiveToAimMapper.IsInitialTemperature(item, timeManager))
                            {
                                // Ignore initial temperatures for the purposes of determining if a calculation time
                                // is time-dependent (or not). Parametric work might change this point of view.
                                continue;
                            }

                            // Items that cannot carry time data are skipped, so only timeable
                            // items are passed to GetTimeDataDefinitionPairs.
                            if (!(item is ApolloSolutionDefinitionManaged.ITimeableObjectWrapper timed))
                            {
                                continue;
                            }

                            var timeAndDefinitionPairCollection = timeManager.GetTimeDataDefinitionPairs(timed);
                            if (timeAndDefinitionPairCollection.Any())
                            {
                                isTimeVarying = true;
                                break;
                            }
                        }

                        // Either signal, a finite end time or any timed item, makes the
                        // calculation and physics type mapping treat the solution as time
                        // dependent.
                        bool anyTimeDependency = hasTimeDependentData || isTimeVarying;

                        var calculationPhysicsTypePair = LiveToAimMapper.ConvertCalculationAndPhysicsType(solutionWrapper, solutionItemRepo, anyTimeDependency, timeManager);
                        newPhysicsData.CalculationType = calculationPhysicsTypePair.Item1;
                        newPhysicsData.PhysicsType = calculationPhysicsTypePair.Item2;

                        // Produce an AIM location from the id's in our collection so that we can know all of the body ids for this particular solution
                        var topologyReferences = FullEmbedding.GetRhSolutionDomain(_activeDocument, solutionId).ToList();

                        // This synchronization runs once per solution inside the loop, under a
                        // write lock taken only if needed. It refreshes the model's references
                        // from the modeling task before the region ids below are converted against
                        // them.
                        using (var writeLockApplicableOnlyHere = ContainerLockHelper.TakeWriteLockIfNecessary(modelingAnchor.Container.ContainerReference))
                        {
                            modelingAnchor.GetModelManagement().SynchronizeWithModelingTask(modelingAnchor, out var cachedRefCollection);
                            modelingAnchor.SynchPersistedReferenceMapFromCachedReferenceCollection(cachedRefCollection);
                            var refManager = model.GetReferenceManager();
                            ModelSynchronizer.Synchronize(model, null, refManager);
                        }
                        // The entity cache is cleared after the synchronization, so location sets
                        // built below are not made from entities cached before it.
                        LocationSet.ClearEntitiesCache(modelingAnchor.OutputModel);

                        // The domain's reference ids are in the modeling side's id space. They are
                        // converted to the model's ids, then cast to ulong for
                        // CreateLocationSetFromReferenceList. A null result becomes
                        // LocationSet.Empty.
                        var knownRegionIds = topologyReferences.Select(location => location.ReferenceId).ToList();
                        var regionIds = modelingAnchor.ConvertModelManagerIdsToAimIds(knownRegionIds);
                        var physicsRegionIds = regionIds.Select(i => (ulong)i).ToList();

                        newPhysicsData.PhysicsRegionLocation =
#pragma warning disable AIM024 // Disable warning since this method doesn't provide convenience to us over the following. Only localized here.
                        LocationSet.CreateLocationSetFromReferenceList(physicsRegionIds, modelingAnchor.OutputModel) ?? LocationSet.Empty;
#pragma warning restore AIM024
                        // Only solutions that have an enclosure creation result get a message.
                        // CriteriaFailure or ValidationFailure append a subtraction warning, and
                        // UnexpectedResults appends a multiple-enclosure warning. Any other result
                        // leaves EnclosureError unset, even though the opening sentence has
                        // already been built.
                        if (FullEmbedding.EnclosureCreationResults.TryGetValue(solutionId, out var valueCreationResult))
                        {
                            var sb = new StringBuilder();
                            sb.Append(Message.Format("The data transferred to AIM included an enclosure containing internal bodies that must be subtracted before the enclosure can be used in AIM."));
                            sb.Append(" ");

                            // create an warning message on the physics object

                            if (valueCreationResult == FullEmbedding.CreateEnclosureResult.CriteriaFailure
                                || valueCreationResult == FullEmbedding.CreateEnclosureResult.ValidationFailure)
                            {
                                sb.Append(Message.Format("During transfer, a problem was detected indicating some bodies failed to be subtracted. Verify the enclosure before proceeding."));
                                newPhysicsData.EnclosureError = sb.ToString();
                            }
                            else if (valueCreationResult == FullEmbedding.CreateEnclosureResult.UnexpectedResults)
                            {
                                sb.Append(Message.Format("During transfer, a problem was detected indicating that the subtraction process resulted in more than one enclosure. Verify the enclosure and physics region location before proceeding."));
                                newPhysicsData.EnclosureError = sb.ToString();
                            }
                        }

                        // The physics region references are expanded to themselves and their
                        // contained entities, then to all their components. This gives the full
                        // set of ids that boundaries and material assignments are resolved
                        // against.
                        var overallEnclosureReferences = newPhysicsData.PhysicsRegionLocation.GetReferences(
#pragma warning disable AIM024 // Disable warning since this method doesn't provide convenience to us over the following. Only localized here.
                        modelingAnchor.OutputModel, RecursionLevel.EntityAndSelf);
#pragma warning restore AIM024

                        var allEnclosureElements = ModelManagementHelper.GetAllComponents(overallEnclosureReferences);
                        var overallEnclosureLocationSet =
#pragma warning disable AIM024 // Disable warning since this method doesn't provide convenience to us over the following. Only localized here.
                        LocationSet.CreateLocationSetFromReferenceList(allEnclosureElements.Select(r => r.Id).ToList(), modelingAnchor.OutputModel) ?? LocationSet.Empty;
#pragma warning restore AIM024

                        // Material assignments are collected and converted together after the
                        // loop, while every other solution item becomes one boundary. Locations
                        // are looked up for every item but used here only for boundaries.
                        var previousMatAssignments = new List<ApolloSolutionDefinitionManaged.MaterialAssignmentWrapper>();
                        foreach (ApolloSolutionDefinitionManaged.SolutionItemWrapper solutionItem in solutionItems)
                        {
                            var locationsForItem = locationRepo.GetLocationsForItem(
                                solutionItem,
                                solutionWrapper);

                            if (solutionItem is ApolloSolutionDefinitionManaged.MaterialAssignmentWrapper mat)
                            {
                                previousMatAssignments.Add(mat);
                            }
                            else
                            {
                                newPhysicsData.Boundaries.Add(LiveToAimMapper.ConvertBoundary(solutionItem, newPhysicsData.PhysicsType, newPhysicsData.CalculationType, locationsForItem, overallEnclosureLocationSet, _activeDocument, modelingAnchor, solutionId, timeManager));
                            }
                        }

                        newPhysicsData.MaterialAssignments = LiveToAimMapper.ConvertMaterialAssignments(
                            previousMatAssignments,
                            overallEnclosureLocationSet,
                            locationRepo,
                            solutionWrapper,
                            solutionId,
                            modelingAnchor,
                            _activeDocument);

                        model.PhysicsOutput.PhysicsData.Add(newPhysicsData);
                    }

                    // Convert all MaterialBase Apollo entities into TWB materials.
                    string materialDbFileName = Path.Combine(roadHouseFolderName, "SolutionMaterials.xml");
                    var rep = new ApolloSolutionDefinitionManaged.MaterialRepository(materialDbFileName);
                    foreach (var apolloMaterialBase in rep.GetAllMaterials())
                    {
                        // A material whose name is already in MaterialDefinitions is skipped, so
                        // repeated names in the file and earlier transfers add nothing twice.
                        if (model.PhysicsOutput.MaterialDefinitions.Any(x => x.MaterialName == apolloMaterialBase.Name))
                        {
                            continue;
                        }

                        // Any material entry that is not a concrete Material aborts the whole
                        // transfer with a user-readable error. The finally block still completes
                        // the live transfer.
                        var apolloMaterial = apolloMaterialBase as ApolloSolutionDefinitionManaged.Material;
                        if (apolloMaterial == null)
                        {
                            throw new UserReadableFailureException($"MaterialBase {apolloMaterialBase.Name} is not of type Material so its transfer is unsupported.");
                        }

                        model.PhysicsOutput.MaterialDefinitions.Add(LiveToAimMapper.ConvertMaterial(apolloMaterial));
                    }
                }
                finally
                {
                    FullEmbedding.CompleteLiveTransfer();
                }
            }
        }

        /// <summary>
        /// Returns null when the name does not end in ".scdoc" (case-sensitive) or the file does
        /// not exist. The name must not be null. On success it returns the unpacked database folder
        /// and leaves the extraction directory in place for the caller to clean up.
        /// </summary>
        private static string ExtractAndReturnRoadHouseFolder(string scdocFileName)
        {
            if (!scdocFileName.EndsWith(".scdoc"))
            {
                return null;
            }

            if (!File.Exists(scdocFileName))
            {
                return null;
            }

            // The saved file is a zip archive. It is copied under a fresh GUID name in the temp
            // folder so that extraction never touches or locks the user's file. The copy is
            // removed once extracted, and the extraction directory when it holds no results.
            string extractionDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var newFileName = extractionDir + ".scdoc";
            File.Copy(scdocFileName, newFileName);
            ZipFile.ExtractToDirectory(newFileName, extractionDir);
            File.Delete(newFileName);

            // When the archive has no results folder, or no database.rh inside it, the whole
            // extraction directory is deleted before returning null, so nothing is left in the
            // temp folder.
            string specialResultsDir = Path.Combine(extractionDir, "SpaceClaim", "SpecialResults");
            if (!Directory.Exists(specialResultsDir))
            {
                Directory.Delete(extractionDir, true);
                return null;
            }

            var roadHouseFolderName = Path.Combine(specialResultsDir, "database");
            var roadHouseFileName = roadHouseFolderName + ".rh";
            if (!File.Exists(roadHouseFileName))
            {
                Directory.Delete(extractionDir, true);
                return null;
            }

            // The .rh file is itself a zip archive. It is unpacked into a folder of the same name
            // without the extension, and that folder holds the solution database and materials
            // file.
            ZipFile.ExtractToDirectory(roadHouseFileName, roadHouseFolderName);
            return roadHouseFolderName;
        }

        /// <summary>
        /// Strips the three-segment suffix that ExtractAndReturnRoadHouseFolder appended, giving
        /// back the GUID extraction directory. The suffix is 10 + 14 + 8 characters plus two
        /// separators, which is 34, and adding the leading separator gives 35. So
        /// "&lt;temp&gt;\&lt;guid&gt;\…\database" is cut back to "&lt;temp&gt;\&lt;guid&gt;". The
        /// input must end with exactly that suffix.
        /// </summary>
        private static string GetTempDirToDelete(string roadHouseFolderName)
        {
            // Length of the SpaceClaim\SpecialResults\database path plus its leading separator
            int numCharsToSkip = Path.Combine("SpaceClaim", "SpecialResults", "database").Length + 1;

            return roadHouseFolderName.Substring(0, roadHouseFolderName.Length - numCharsToSkip);
        }

        /// <summary>
        /// An unknown id is ignored and no exception is thrown.
        /// </summary>
        public static void ResyncDocument(string docId)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var doc = _documentTracker.TryGetDocument(docId);
            if (doc != null)
            {
                FullEmbedding.ForceModelSynchronization(doc);
            }
        }

        /// <summary>
        /// An unknown id is ignored. Known ids go to the IDocument overload, which closes the
        /// windows and untracks the document.
        /// </summary>
        public static void RemoveDocument(string docId)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var doc = _documentTracker.TryGetDocument(docId);
            if (doc != null)
            {
                RemoveDocument(doc);
            }
        }

        /// <summary>
        /// Every editor window showing the document is closed before the document leaves the
        /// tracker. _activeDocument is not changed here.
        /// </summary>
        public static void RemoveDocument(IDocument doc)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var windows = FullEmbedding.GetWindowsForDocument(doc);
            foreach (var window in windows)
            {
                FullEmbedding.CloseWindow(window);
            }
            _documentTracker.Remove(doc);
        }

        public static void ClearAllDocuments()
        {
            if (IsBatchMode(true))
            {
                return;
            }

            // The documents are copied to a list first, because RemoveDocument removes entries
            // from the tracker while this loop runs.
            var allDocs = _documentTracker.GetAllDocuments().ToList();
            foreach (var doc in allDocs)
            {
                RemoveDocument(doc);
            }
        }

        /// <summary>
        /// The document is removed from the tracker and re-added around the save. The returned id
        /// is whatever Add yields afterward, and callers should keep that one instead of docId. If
        /// the id is unknown, nothing is saved and docId is returned unchanged.
        /// </summary>
        public static string SaveDocument(string docId, string filePath)
        {
            if (IsBatchMode(true))
            {
                return string.Empty;
            }

            var doc = _documentTracker.TryGetDocument(docId);
            if (doc != null)
            {
                _documentTracker.Remove(doc);
                _activeDocument = doc;

                try
                {
                    FullEmbedding.SaveFile(filePath);
                }
                catch
                {
                    // A failed save keeps the document tracked under its old id.
                    _documentTracker.Add(doc);
                    throw;
                }
                return _documentTracker.Add(doc);
            }

            return docId;
        }

        /// <summary>
        /// Writes a copy of the source to targetFilePath, then opens that file as a new tracked
        /// document that becomes active. Messages from this open are not published. An unknown
        /// source id returns an empty string and does nothing.
        /// </summary>
        public static string DuplicateDocument(string sourceDocId, string targetFilePath)
        {
            if (IsBatchMode(true))
            {
                return string.Empty;
            }

            IDocument sourceDoc = _documentTracker.TryGetDocument(sourceDocId);
            if (sourceDoc != null)
            {
                _activeDocument = sourceDoc;

                // Save a copy of the document to the target file path
                FullEmbedding.SaveFileCopy(sourceDoc, targetFilePath);

                // Open a document from the new file for the target
                OpenFileResults results = FullEmbedding.OpenFile(targetFilePath);
                // As in OpenDocument, a failed open fails the command and leaves the source active.
                IDocument targetDoc = results.Document;
                if (targetDoc == null)
                {
                    throw new UserReadableFailureException(Message.Format("Import of {0} failed", targetFilePath));
                }
                _activeDocument = targetDoc;

                return _documentTracker.Add(targetDoc);
            }
            return string.Empty;
        }

        public static void SetDocumentDisplayName(string docId, string displayName)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var doc = _documentTracker.TryGetDocument(docId);
            if (doc != null)
            {
                FullEmbedding.SetDocumentDisplayName(doc, displayName);
            }
        }

        public static bool ExecuteScript(string script)
        {
            if (IsBatchMode(true))
            {
                return false;
            }

            return FullEmbedding.ExecuteScript(script);
        }
        #endregion

        #region Manage Active Document

        /// <summary>
        /// Switch the geometry editor between model and design mode.
        /// </summary>
        /// <param name="mode"></param>
        static void SetDocumentMode(DocumentMode mode)
        {
            // Any mode other than Model selects the design toolset.
            FullEmbedding.SetMode(mode == DocumentMode.Model ? FullEmbedding.Mode.Model : FullEmbedding.Mode.Design);
        }

        /// <summary>
        /// API to set active document in modeling side.
        /// </summary>
        /// <param name="docId">The key(id) of the document to be made active.</param>
        /// <param name="mode">Set this parameter to DocumentMode.Design to display the Design toolset,
        /// to DocumentMode.Model to display the Model toolset.</param>
        public static void SetActiveDocument(string docId, DocumentMode mode = DocumentMode.Design)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var doc = _documentTracker.TryGetDocument(docId);
            if (doc == null)
            {
                return;
            }

            // Switch mode first
            SetDocumentMode(mode);

            _activeDocument = doc;
        }

        /// <summary>
        /// Only the first window for the active document is shown. Nothing happens if it has no
        /// windows.
        /// </summary>
        public static void ShowActiveDocWindow()
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var windows = FullEmbedding.GetWindowsForDocument(_activeDocument);
            var firstWindow = windows.FirstOrDefault();
            if (firstWindow != null)
            {
                FullEmbedding.ShowWindow(firstWindow, true);
            }
        }

        /// <summary>
        /// Closes only the first window of the active document. ReleaseResources calls this before
        /// stopping the editor.
        /// </summary>
        public static void CloseActiveDocWindow()
        {
            if (IsBatchMode(true))
            {
                return;
            }

            var windows = FullEmbedding.GetWindowsForDocument(_activeDocument);
            var firstWindow = windows.FirstOrDefault();
            if (firstWindow != null)
            {
                FullEmbedding.CloseWindow(firstWindow);
            }
        }

        /// <summary>
        /// The id comes from the editor's unique document key, not from a stored tracker entry. It
        /// is empty when no document is active.
        /// </summary>
        public static string GetActiveDocumentId()
        {
            if (IsBatchMode(true))
            {
                return string.Empty;
            }

            return _activeDocument == null ? string.Empty : FullEmbedding.GetUniqueDocumentKey(_activeDocument);
        }
        #endregion

        #region PartManagement

        /// <summary>
        /// Only a tracked object of the concrete Document type gets a part manager. An unknown id,
        /// or any other IDocument implementation, returns null.
        /// </summary>
        public static IPartManager GetPartMgrPtr(string docId)
        {
            if (IsBatchMode(true))
            {
                return null;
            }

            if (_documentTracker.TryGetDocument(docId) is Document doc)
            {
                IPmPartMgr dsPartMgr = FullEmbedding.GetTransferPartManager(doc);
                return PmPartMgrWrapperFactory.CreateInstance(dsPartMgr);
            }

            return null;
        }

        /// <summary>
        /// Uses the same Document type test as GetPartMgrPtr. The native configuration's raw form
        /// is wrapped so callers see IProvideShareableConfiguration.
        /// </summary>
        public static IProvideShareableConfiguration GetRootConfigurationFromDocument(string docId)
        {
            if (IsBatchMode(true))
            {
                return null;
            }

            if (_documentTracker.TryGetDocument(docId) is Document doc)
            {
                IMelmedexNativeConfiguration rootConfiguration = FullEmbedding.GetTransferConfiguration(doc);
                return new TransferConfigurationWrapper(rootConfiguration.RawConfiguration);
            }

            return null;
        }
        #endregion
        #region Validation
        /// <summary>
        /// What is intended is for validation before transferring document from SCDM to TWB
        /// </summary>
        /// <param name="docId"></param>
        /// <returns>Can transfer or not</returns>
        public static bool HasValidModelData(string docId)
        {
            if (IsBatchMode(true))
            {
                return false;
            }

            var doc = _documentTracker.TryGetDocument(docId);
            return doc != null && FullEmbedding.HasValidModelData(doc);
        }
        #endregion

        #region Release Resources

        /// <summary>
        /// The order matters. The active window is closed first, then OkToClose runs only when
        /// scripting was enabled at initialization, and Stop is called last.
        /// </summary>
        public static void ReleaseResources()
        {
            if (IsBatchMode(true))
            {
                return;
            }

            CloseActiveDocWindow();
            if (_isScriptingEnabled)
            {
                FullEmbedding.OkToClose();
            }

            FullEmbedding.Stop();
        }

        #endregion

        /// <summary>
        /// Returns null in batch mode or for an unknown id. Otherwise the dimensions are converted
        /// and applied, and the editor's status is translated into a ModelingParameterUpdateStatus.
        /// </summary>
        public static ModelingParameterUpdateStatus UpdateParameters(string docId, IEnumerable<GeometryDimension> dimensions)
        {
            if (IsBatchMode(true))
            {
                return null;
            }

            var doc = _documentTracker.TryGetDocument(docId);
            if (doc != null)
            {
                DrivenParameterUpdateStatus drivenParaStatus = FullEmbedding.UpdateParameters(doc, ToDrivenParameters(dimensions));
                return GetParameterUpdateStatus(drivenParaStatus);
            }

            return null;
        }

        /// <summary>
        /// Each value is converted from its own unit into the "SI" unit system for its UnitType,
        /// then paired with the dimension's CAD name. The output keeps the input order, one
        /// parameter per dimension.
        /// </summary>
        static List<DrivenParameter> ToDrivenParameters(IEnumerable<GeometryDimension> dimensions)
        {
            var driveParas = new List<DrivenParameter>();

            foreach (var geoDim in dimensions)
            {
                Quantity para = geoDim.Value;
                double value = UnitsManager.ConvertToUnitSystem(para.Value, (string)para.Unit, "SI", geoDim.UnitType);
                driveParas.Add(new DrivenParameter(geoDim.CadName, value));
            }

            return driveParas;
        }

        /// <summary>
        /// When there are no failures, unexpected results or warnings, a parameterless status is
        /// returned. Otherwise only the names of failed and unexpected items are carried over,
        /// along with the warning messages.
        /// </summary>
        static ModelingParameterUpdateStatus GetParameterUpdateStatus(DrivenParameterUpdateStatus modelingStatus)
        {
            var status = new ModelingParameterUpdateStatus();
            if (!modelingStatus.Failures.Any() && !modelingStatus.UnexpectedResults.Any() && !modelingStatus.WarningMessages.Any())
            {
                return status;
            }

            var failures = modelingStatus.Failures.Select(x => x.Name);
            var unexpectedResults = modelingStatus.UnexpectedResults.Select(x => x.Name);
            var warnings = modelingStatus.WarningMessages;
            return new ModelingParameterUpdateStatus(failures, unexpectedResults, warnings);
        }

        #region Utility Functions

        /// <summary>
        /// Null, empty and unrecognised strings all give meters. "km" and "dm" also map to meters,
        /// while "mi" and "yd" map to feet. These fallbacks are the ones
        /// NotifyUserOfUnsupportedLengthUnit reports. Matching is exact and case-sensitive, so "M"
        /// gives meters only through the default.
        /// </summary>
        static LengthType GetLengthTypeFromString(string lengthUnit)
        {
            LengthType units = LengthType.Meters;

            if (string.IsNullOrEmpty(lengthUnit))
            {
                units = LengthType.Meters;
            }
            else
            {
                switch (lengthUnit)
                {
                    case "km":
                        units = LengthType.Meters;
                        break;
                    case "m":
                        units = LengthType.Meters;
                        break;
                    case "dm":
                        units = LengthType.Meters;
                        break;
                    case "cm":
                        units = LengthType.Centimeters;
                        break;
                    case "mm":
                        units = LengthType.Millimeters;
                        break;
                    case "mi":
                        units = LengthType.Feet;
                        break;
                    case "in":
                        units = LengthType.Inches;
                        break;
                    case "ft":
                        units = LengthType.Feet;
                        break;
                    case "foot":
                        units = LengthType.Feet;
                        break;
                    case "yd":
                        units = LengthType.Feet;
                        break;
                    case "um":
                        units = LengthType.Micrometers;
                        break;
                    case "nm":
                        units = LengthType.Nanometers;
                        break;
                }
            }

            return units;
        }


        /// <summary>
        /// "Light" is RGB 243,243,243 and "Dark" is RGB 147,149,152. Any other theme returns the
        /// default Color value unchanged.
        /// </summary>
        static Color GetRGBFromTheme(string theme)
        {
            Color color = new Color();

            switch (theme)
            {
                case "White":
                    color = Color.White;
                    break;
                case "Light":
                    color = Color.FromArgb(243, 243, 243);
                    break;
                case "Dark":
                    color = Color.FromArgb(147, 149, 152);
                    break;
            }

            return color;
        }

        /// <summary>
        /// Only "ja" and "zh" are rewritten, to "ja-jp" and "zh-hanS". Every other code, including
        /// "ja-jp" itself, passes through as given. The argument must not be null.
        /// </summary>
        static string GetMappedLocale(string aimLocale)
        {
            if (aimLocale.Equals("ja"))
            {
                return "ja-jp";
            }
            else if (aimLocale.Equals("zh"))
            {
                return "zh-hanS";
            }
            else
            {
                return aimLocale;
            }
        }

        #endregion

        #region Miscellaneous Functions

        /// <summary>
        /// These three members just forward to the editor once IsBatchMode has let the call
        /// through.
        /// </summary>
        public static void RaiseIdle()
        {
            if (IsBatchMode(true))
            {
                return;
            }

            FullEmbedding.RaiseIdle();
        }

        public static void PurgeUndoStack()
        {
            if (IsBatchMode(true))
            {
                return;
            }

            FullEmbedding.PurgeUndoStack();
        }

        public static void SetEmbeddedWindowVisible(bool visible)
        {
            if (IsBatchMode(true))
            {
                return;
            }

            FullEmbedding.EmbeddedWindowVisible = visible;
        }
        #endregion

        #region Internal Only Functions

        /// <summary>
        /// Determines the SpaceClaim incubators that should be enabled based on SCDM feature flags
        /// </summary>
        /// <returns>A list of incubators to enable</returns>
        static List<string> GetEnabledIncubators()
        {
            // Each feature flag adds at most one incubator name. Beam meshing also needs the
            // meshing integration and beams incubators, and the Contains checks stop beams from
            // being listed twice when beam support already added it.
            var enabledIncubators = new List<string>();

            if (Features.IsModelingBeamSupportEnabled())
            {
                enabledIncubators.Add(IncubatorOptions.AIMEnableBeamsText);
            }

            if (Features.IsModelingFacetToolsEnabled())
            {
                enabledIncubators.Add(IncubatorOptions.AIMEnableFacetsText);
            }

            if (Features.IsModelingJournalingEnabled())
            {
                enabledIncubators.Add(IncubatorOptions.AIMJournalingText);
            }

            // Beam Meshing is experimental and requires Meshing Integration to be enabled
            if (Features.IsModelingBeamMeshingEnabled())
            {
                if (!enabledIncubators.Contains(IncubatorOptions.MelmedexMeshingIntegrationText))
                {
                    enabledIncubators.Add(IncubatorOptions.MelmedexMeshingIntegrationText);
                }
                if (!enabledIncubators.Contains(IncubatorOptions.AIMEnableBeamsText))
                {
                    enabledIncubators.Add(IncubatorOptions.AIMEnableBeamsText);
                }
            }

            return enabledIncubators;
        }

        /// <summary>
        /// Errors are published first, then warnings, then information messages. Each uses
        /// PublishAndWait, so every message is delivered before the next is sent and before
        /// OpenDocument goes on.
        /// </summary>
        static void PostMessages(OpenFileResults openFileResults)
        {
            foreach (ResultMessage msg in openFileResults.ErrorMessages)
            {
                CurrentContext.AsQueryContext.EventManager.PublishAndWait(new StandardMessageEvent(Melmedex.Core.Messaging.MessageType.Error,
                                                                                                              string.Empty,
                                                                                                              string.Empty,
                                                                                                              msg.Message,
                                                                                                              null,
                                                                                                              string.Empty,
                                                                                                              string.Empty));
            }
            foreach (ResultMessage msg in openFileResults.WarningMessages)
            {
                CurrentContext.AsQueryContext.EventManager.PublishAndWait(new StandardMessageEvent(Melmedex.Core.Messaging.MessageType.Warning,
                                                                                                              string.Empty,
                                                                                                              string.Empty,
                                                                                                              msg.Message,
                                                                                                              null,
                                                                                                              string.Empty,
                                                                                                              string.Empty));
            }
            foreach (ResultMessage msg in openFileResults.InfoMessages)
            {
                CurrentContext.AsQueryContext.EventManager.PublishAndWait(new StandardMessageEvent(Melmedex.Core.Messaging.MessageType.Information,
                                                                                                              string.Empty,
                                                                                                              string.Empty,
                                                                                                              msg.Message,
                                                                                                              null,
                                                                                                              string.Empty,
                                                                                                              string.Empty));
            }
        }

        /// <summary>
        /// Check and show Warning messages if API is trying to run in Batch Mode
        /// </summary>
        /// <param name="postWarning">flag that determines if warnings are posted</param>
        /// <returns>flag that indicates whether this is batch mode</returns>
        static bool IsBatchMode(bool postWarning = true)
        {
            // The process's own command line is read only once. It counts as batch mode when it
            // has "-B" and lacks "-I". If the arguments cannot be read, interactive mode is
            // assumed.
            if (_isBatchMode == null)
            {
                try
                {
                    var processArguments = ProcessUtilities.GetProcessArguments(System.Diagnostics.Process.GetCurrentProcess().Id);
                    _isBatchMode = processArguments.Contains("-B")
                        && !processArguments.Contains("-I");
                }
                catch (Exception)
                {
                    _isBatchMode = false;
                }
            }

            // Frame 1 of the stack is the direct caller, so the trace line names the public method
            // that was refused. The user-facing warning is then published and awaited. Both are
            // skipped when postWarning is false.
            if ((bool)_isBatchMode && postWarning)
            {
                string callingMethodName = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                Trace.WriteLine("Calling Method - ModelingAPI." + callingMethodName + " - Execution is not enabled in Batch mode.");
                CurrentContext.AsQueryContext.EventManager.PublishAndWait(new StandardMessageEvent(Melmedex.Core.Messaging.MessageType.Warning,
                                                                                                              string.Empty,
                                                                                                              string.Empty,
                                                                                                              Message.Format("Modeling API execution is not enabled in Batch mode."),
                                                                                                              null,
                                                                                                              string.Empty,
                                                                                                              string.Empty));
            }
            return (bool)_isBatchMode;
        }
        #endregion
    }
}
