using Melmedex.Core.Commands;
using Melmedex.ProjectSchematic;
using Melmedex.Study.Services.Controls.Modeling;
using Melmedex.Utilities;
using System;
using System.CodeDom.Compiler;
using System.IO;

namespace Melmedex.Modeling.Core.Queries
{
    [Query("GetDocumentSavePath", Namespace = "Modeling", Exposure = Melmedex.Core.DataSpecs.ExposureLevel.External)]
    public class GetDocumentSavePath : IQuery
    {
        [Parameter(IsReturnValue = true)]
        public Output<String> DocumentSavePath;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public bool _IsArgListProcessed_;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        private System.Collections.Generic.List<String> _argumentsList_;

        public void Execute(IQueryContext context)
        {
            string workbenchModelingDirectory;

            Melmedex.Core.DataModel.DataObjects.DataObjectContainer documentContainer = ModelingContainerHelper.GetContainer();

            SystemPropertyDictionary containerProperties = Melmedex.ProjectSchematic.Queries.GetSystemPropertiesForContainerQuery.InvokeAndWait(context, documentContainer.ContainerReference, null);
            string modelingSystemUniqueDirectoryName = string.Empty;
            if (containerProperties != null && containerProperties.TryGetValue("UniqueSystemDirectoryName", out var value))
            {
                modelingSystemUniqueDirectoryName = ListOperations.First(value);
            }

            if (string.IsNullOrEmpty(modelingSystemUniqueDirectoryName))
            {
                workbenchModelingDirectory = Melmedex.ProjectSchematic.Queries.GetUniqueSystemDirectoryNameForContainerQuery.InvokeAndWait(context, documentContainer.ContainerReference);
            }
            else
            {
                workbenchModelingDirectory = modelingSystemUniqueDirectoryName;
            }

            if (String.IsNullOrEmpty(workbenchModelingDirectory))
            {
                workbenchModelingDirectory = "Modeling";
            }

            // create sub-folder named "AIM" inside the system directory
            workbenchModelingDirectory += Path.DirectorySeparatorChar + @"AIM";

            string filesDir = context.Project.FileManager.ProjectFilesDirectoryPath;
            string designPointFolderName = context.Project.FileManager.DesignPointWorkDirectoryName;
            string workbenchModelingPath = filesDir + Path.DirectorySeparatorChar + designPointFolderName + Path.DirectorySeparatorChar + workbenchModelingDirectory;

            // Making sure directory exists!
            if (!System.IO.Directory.Exists(workbenchModelingPath))
            {
                System.IO.Directory.CreateDirectory(workbenchModelingPath);
            }

            workbenchModelingPath = workbenchModelingPath + Path.DirectorySeparatorChar;
            DocumentSavePath.Set(workbenchModelingPath);
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<String> InvokeAsync(IQueryContext context)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            context.InvokeAsync(query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static String InvokeAndWait(IQueryContext context)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            InvokeConfiguration invokeConfiguration = new InvokeConfiguration();
            invokeConfiguration.WillBeWaitedFor = true;
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<String> InvokeAsync(IQueryContext context, Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            context.InvokeAsync(progressMonitor, query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static String InvokeAndWait(IQueryContext context, Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            InvokeConfiguration invokeConfiguration = new InvokeConfiguration();
            invokeConfiguration.WillBeWaitedFor = true;
            invokeConfiguration.ProgressMonitor = progressMonitor;
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<String> InvokeAsync(IQueryContext context, InvokeConfiguration invokeConfiguration)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            context.InvokeAsync(invokeConfiguration, query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static String InvokeAndWait(IQueryContext context, InvokeConfiguration invokeConfiguration)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            invokeConfiguration = invokeConfiguration.Clone();
            invokeConfiguration.WillBeWaitedFor = true;
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<String> InvokeAsync()
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            CurrentContext.AsQueryContext.InvokeAsync(query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static String InvokeAndWait()
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            InvokeConfiguration invokeConfiguration = new InvokeConfiguration();
            invokeConfiguration.WillBeWaitedFor = true;
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<String> InvokeAsync(InvokeConfiguration invokeConfiguration)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static String InvokeAndWait(InvokeConfiguration invokeConfiguration)
        {
            GetDocumentSavePath query = new GetDocumentSavePath();
            Output<String> outputInvokeAsync = new Output<String>();
            query.SetDocumentSavePath(outputInvokeAsync);
            invokeConfiguration = invokeConfiguration.Clone();
            invokeConfiguration.WillBeWaitedFor = true;
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static GetDocumentSavePath Create()
        {
            return new GetDocumentSavePath();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public GetDocumentSavePath SetDocumentSavePath(Output<String> new_DocumentSavePath)
        {
            this.DocumentSavePath = new_DocumentSavePath;
            this._arguments_.Add("DocumentSavePath");
            return this;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public System.Collections.Generic.IEnumerable<String> _SpecifiedArguments_
        {
            get
            {
                return _argumentsList_;
            }
            set
            {
                _argumentsList_ = new System.Collections.Generic.List<String>(value);
            }
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static string _GetDocumentation_(string paramName)
        {
            if (paramName.Length == 0)
            {
                return "<summary>\r\n Returns the document save path in reference to the AIM Addin's project location\r\n </summary>";
            }
            return null;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        private System.Collections.Generic.List<String> _arguments_
        {
            get
            {
                if (this._argumentsList_ == null)
                {
                    this._argumentsList_ = new System.Collections.Generic.List<String>();
                }
                return this._argumentsList_;
            }
        }

    }
}
