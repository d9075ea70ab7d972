/*
 * Listens to framework events and routes modeling-related ones to the add-in. The constructor
 * subscribes the instance as both filter and observer. IsMatch admits six event names and Receive
 * dispatches five of them; ProjectAboutToSave passes the filter but has no branch, so it is
 * received and ignored. Started-editing events reload the document before refreshing parameters.
 * Project replacement closes open documents beforehand and resynchronizes units afterwards, in
 * both cases only once modeling is initialized and a data container exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.Events;
using Melmedex.Modeling.Core.Events;
using Melmedex.Study.Core;
using Melmedex.Study.Core.Common.Import;
using Melmedex.Study.Core.ExtensionMethods;

namespace Melmedex.Modeling.Core
{
    internal class ModelingEventHandler : IEventFilter, IEventObserver
    {
        public ModelingEventHandler()
        {
            EventManager.FrameworkInstance.Subscribe(this, this);
        }

        public bool IsMatch(IEvent eventInformation)
        {
            return eventInformation.Name == "StartedEditing" ||
                   eventInformation.Name == "CloseModelingView" ||
                   eventInformation.Name == "ProjectAboutToReplace" ||
                   eventInformation.Name == "ProjectReplaced" ||
                   eventInformation.Name == "ProjectAboutToSave" ||
                   eventInformation.Name == "ScriptVersionChanged";
        }

        public void Receive(IEvent eventInformation)
        {
            if (eventInformation.Name == "StartedEditing")
            {
                HandleStartedEditingEvent(eventInformation);
            }
            else if (eventInformation.Name == "CloseModelingView")
            {
                Addin.PublishFinishedEditingEvent();
            }
            else if (eventInformation.Name == "ProjectAboutToReplace")
            {
                HandleProjectAboutToBeReplacedEvent();
            }
            else if (eventInformation.Name == "ProjectReplaced")
            {
                HandleProjectReplacedEvent();
            }
            else if (eventInformation.Name == "ScriptVersionChanged")
            {
                HandleScriptVersionChanged(eventInformation);
            }
        }

        private static void HandleStartedEditingEvent(IEvent eventInformation)
        {
            // An event named StartedEditing that is not a StartedEditingEvent instance is ignored.
            var editingEvent = eventInformation as StartedEditingEvent;
            if (editingEvent == null)
            {
                return;
            }
            // The document reload runs before the parameter check; both go through a fresh
            // ModelingCommandAndQueryAdapter.
            LoadDocumentIfNecessary(editingEvent);
            UpdateModelingParametersIfNecessary(editingEvent);
        }

        private static void HandleProjectAboutToBeReplacedEvent()
        {
            // All work is skipped until the add-in reports modeling as initialized, and also when
            // no data container exists.
            if (!Addin.ModelingIsInitialized)
            {
                return;
            }
            DataContainer container = DataContainerHelper.GetASimDataContainer();
            if (container == null)
            {
                return;
            }
            // Only anchors that currently hold a document reference are closed; the Where is lazy,
            // so the filter is evaluated while the loop runs.
            IEnumerable<Study.Services.Controls.Modeling.Modeling> modelingAnchors = container.
                GetDataObjectsByType<Study.Services.Controls.Modeling.Modeling>().
                    Where(modelingAnchor => modelingAnchor.DocumentReference != null);
            foreach (Study.Services.Controls.Modeling.Modeling modelingAnchor in modelingAnchors)
            {
                modelingAnchor.CloseDocument();
            }
        }

        private static void HandleProjectReplacedEvent()
        {
            if (!Addin.ModelingIsInitialized)
            {
                return;
            }
            DataContainer container = DataContainerHelper.GetASimDataContainer();
            if (container == null)
            {
                return;
            }
            // Units are resynchronized after the new project is in place; no documents are
            // reopened here.
            Addin.Instance.SynchronizeModelingUnits();
        }

        private void HandleScriptVersionChanged(IEvent eventInformation)
        {
            // The as casts give null when a key is absent or not a Version, and those nulls are
            // passed on unchanged.
            var oldScriptVersion = eventInformation.GetData("OldScriptVersion") as Version;
            var newScriptVersion = eventInformation.GetData("NewScriptVersion") as Version;
            Addin.Instance.OnScriptVersionChanged(oldScriptVersion, newScriptVersion);
        }

        private static void LoadDocumentIfNecessary(StartedEditingEvent editingEvent)
        {
            new Study.Services.Controls.Modeling.ModelingCommandAndQueryAdapter().ReloadDocumentIfNecessary(
                editingEvent.ModelingReference);
        }

        private static void UpdateModelingParametersIfNecessary(StartedEditingEvent editingEvent)
        {
            if (!editingEvent.ModelingReference.TryBind<Study.Services.Controls.Modeling.Modeling>(out var modeling))
            {
                return;
            }
            ModelingImportSource importSource = modeling.ModelingImportSource;

            // Parameters are pushed only when the import source has pending changes other than a
            // file path change, and the update runs inside a DisableRecording scope of the write
            // context.
            if (importSource.HasPendingChangesExceptFilePathChange)
            {
                using (CurrentContext.AsWriteContext.DisableRecording())
                {
                    new Study.Services.Controls.Modeling.ModelingCommandAndQueryAdapter().UpdateParameters(editingEvent.ModelingReference);
                }
            }
        }
    }
}
