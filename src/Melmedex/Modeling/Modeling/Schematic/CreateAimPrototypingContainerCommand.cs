using System.Collections.Generic;

using Melmedex.Core.Commands;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.ProgressMonitoring;
using Melmedex.Study.Services.Controls.Modeling;
using System.CodeDom.Compiler;

namespace Melmedex.Modeling.Modeling.Schematic
{
    /// <summary>
    /// Command to create an AIM Prototyping container.
    /// </summary>
    [Command]
    public class CreateAimPrototypingContainerCommand : ICommand
    {
        /// <summary>
        /// Assigns a name to the new container.
        /// </summary>
        [Parameter]
        public string Name;

        /// <summary>
        /// Output value. After the command is invoked, this output parameter is set to the container that's been created.
        /// </summary>
        [Parameter(IsOptional = true)]
        public Output<DataContainerReference> CreatedContainer = null;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public bool _IsArgListProcessed_;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        private List<string> _argumentsList_;

        public void Execute(IFullContext context)
        {
            // Create new modeling container
            var modelingContainer = new DataObjectContainer($"{typeof(Core.Addin)}:Default");

            var dataContainerReference = context.Project.AddContainer(modelingContainer, Name, ModelingContainerHelper.MagicKey);

            using (context.ContainerWriteLock(modelingContainer.ContainerReference))
            {
                if (CreatedContainer != null)
                    CreatedContainer.Set(dataContainerReference);
            }

        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CommandAsyncResult InvokeAsync(IProtectedContext context, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            return context.InvokeAsync(command);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static void InvokeAndWait(IProtectedContext context, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            var configuration = new InvokeConfiguration();
            configuration.WillBeWaitedFor = true;
            context.InvokeAsync(configuration, command).Wait();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CommandAsyncResult InvokeAsync(IProtectedContext context, IProgressMonitor progressMonitor, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            return context.InvokeAsync(progressMonitor, command);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static void InvokeAndWait(IProtectedContext context, IProgressMonitor progressMonitor, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            var configuration = new InvokeConfiguration();
            configuration.WillBeWaitedFor = true;
            configuration.ProgressMonitor = progressMonitor;
            context.InvokeAsync(configuration, command).Wait();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CommandAsyncResult InvokeAsync(IProtectedContext context, InvokeConfiguration invokeConfiguration, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            return context.InvokeAsync(invokeConfiguration, command);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static void InvokeAndWait(IProtectedContext context, InvokeConfiguration invokeConfiguration, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            var configuration = invokeConfiguration.Clone();
            configuration.WillBeWaitedFor = true;
            context.InvokeAsync(configuration, command).Wait();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CommandAsyncResult InvokeAsync(string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            return CurrentContext.AsCommandContext.InvokeAsync(command);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static void InvokeAndWait(string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            var configuration = new InvokeConfiguration();
            configuration.WillBeWaitedFor = true;
            CurrentContext.AsCommandContext.InvokeAsync(configuration, command).Wait();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CommandAsyncResult InvokeAsync(InvokeConfiguration invokeConfiguration, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            return CurrentContext.AsCommandContext.InvokeAsync(invokeConfiguration, command);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static void InvokeAndWait(InvokeConfiguration invokeConfiguration, string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            var configuration = invokeConfiguration.Clone();
            configuration.WillBeWaitedFor = true;
            CurrentContext.AsCommandContext.InvokeAsync(configuration, command).Wait();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CreateAimPrototypingContainerCommand Create()
        {
            return new CreateAimPrototypingContainerCommand();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CreateAimPrototypingContainerCommand Create(string Name)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            return command;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static CreateAimPrototypingContainerCommand Create(string Name, Output<DataContainerReference> CreatedContainer)
        {
            var command = new CreateAimPrototypingContainerCommand();
            command.SetName(Name);
            command.SetCreatedContainer(CreatedContainer);
            return command;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public CreateAimPrototypingContainerCommand SetName(string new_Name)
        {
            Name = new_Name;
            _arguments_.Add("Name");
            return this;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public CreateAimPrototypingContainerCommand SetCreatedContainer(Output<DataContainerReference> new_CreatedContainer)
        {
            CreatedContainer = new_CreatedContainer;
            _arguments_.Add("CreatedContainer");
            return this;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public void InvokeAndWait(IProtectedContext context)
        {
            context.InvokeAsync(this).Wait();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public CommandAsyncResult InvokeAsync(IProtectedContext context)
        {
            return context.InvokeAsync(this);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public void InvokeAndWait(IProgressMonitor progressMonitor, IProtectedContext context)
        {
            context.InvokeAsync(progressMonitor, this).Wait();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public CommandAsyncResult InvokeAsync(IProgressMonitor progressMonitor, IProtectedContext context)
        {
            return context.InvokeAsync(progressMonitor, this);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public IEnumerable<string> _SpecifiedArguments_
        {
            get { return _argumentsList_; }
            set { _argumentsList_ = new List<string>(value); }
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static string _GetDocumentation_(string paramName)
        {
            return null;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        private List<string> _arguments_
        {
            get
            {
                if (_argumentsList_ == null)
                    _argumentsList_ = new List<string>();
                return _argumentsList_;
            }
        }
    }
}
