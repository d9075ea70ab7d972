using System;
using System.CodeDom.Compiler;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Study.Core.CfgMgmt.Contracts;

namespace Melmedex.Modeling.Core.Queries
{
    [Query("GetConfiguration", Namespace = "Modeling", Exposure = Melmedex.Core.DataSpecs.ExposureLevel.External)]
    public class GetConfiguration : IQuery
    {
        [Parameter]
        public DataReference DocumentReference;

        [Parameter(IsReturnValue = true)]
        public Output<Object> ConfigurationPtr;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public bool _IsArgListProcessed_;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        private System.Collections.Generic.List<String> _argumentsList_;

        public void Execute(IQueryContext context)
        {
            using (CurrentContext.AsQueryContext.ContainerReadLock(DocumentReference.Container))
            {
                string documentId = (string)context.Project.GetProperty(DocumentReference, "DocumentId");
                IProvideShareableConfiguration configuration = ModelingAPI.GetRootConfigurationFromDocument(documentId);
                ConfigurationPtr.Set(configuration);
            }
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<Object> InvokeAsync(IQueryContext context, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            context.InvokeAsync(query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Object InvokeAndWait(IQueryContext context, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            InvokeConfiguration invokeConfiguration = new InvokeConfiguration();
            invokeConfiguration.WillBeWaitedFor = true;
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<Object> InvokeAsync(IQueryContext context, Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            context.InvokeAsync(progressMonitor, query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Object InvokeAndWait(IQueryContext context, Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            InvokeConfiguration invokeConfiguration = new InvokeConfiguration();
            invokeConfiguration.WillBeWaitedFor = true;
            invokeConfiguration.ProgressMonitor = progressMonitor;
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<Object> InvokeAsync(IQueryContext context, InvokeConfiguration invokeConfiguration, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            context.InvokeAsync(invokeConfiguration, query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Object InvokeAndWait(IQueryContext context, InvokeConfiguration invokeConfiguration, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            invokeConfiguration = invokeConfiguration.Clone();
            invokeConfiguration.WillBeWaitedFor = true;
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<Object> InvokeAsync(DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            CurrentContext.AsQueryContext.InvokeAsync(query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Object InvokeAndWait(DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            InvokeConfiguration invokeConfiguration = new InvokeConfiguration();
            invokeConfiguration.WillBeWaitedFor = true;
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<Object> InvokeAsync(InvokeConfiguration invokeConfiguration, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query);
            return outputInvokeAsync;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Object InvokeAndWait(InvokeConfiguration invokeConfiguration, DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            invokeConfiguration = invokeConfiguration.Clone();
            invokeConfiguration.WillBeWaitedFor = true;
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query).Wait();
            return outputInvokeAsync.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static GetConfiguration Create()
        {
            return new GetConfiguration();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static GetConfiguration Create(DataReference DocumentReference)
        {
            GetConfiguration query = new GetConfiguration();
            query.SetDocumentReference(DocumentReference);
            Output<Object> outputInvokeAsync = new Output<Object>();
            query.SetConfigurationPtr(outputInvokeAsync);
            return query;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public GetConfiguration SetDocumentReference(DataReference new_DocumentReference)
        {
            this.DocumentReference = new_DocumentReference;
            this._arguments_.Add("DocumentReference");
            return this;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public GetConfiguration SetConfigurationPtr(Output<Object> new_ConfigurationPtr)
        {
            this.ConfigurationPtr = new_ConfigurationPtr;
            this._arguments_.Add("ConfigurationPtr");
            return this;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public Object InvokeAndWait(IQueryContext context)
        {
            if (this.ConfigurationPtr == null)
            {
                this.SetConfigurationPtr(new Output<Object>());
            }
            context.InvokeAsync(this).Wait();
            return this.ConfigurationPtr.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public Output<Object> InvokeAsync(IQueryContext context)
        {
            if (this.ConfigurationPtr == null)
            {
                this.SetConfigurationPtr(new Output<Object>());
            }
            context.InvokeAsync(this);
            return this.ConfigurationPtr;
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public Object InvokeAndWait(Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor, IQueryContext context)
        {
            if (this.ConfigurationPtr == null)
            {
                this.SetConfigurationPtr(new Output<Object>());
            }
            context.InvokeAsync(progressMonitor, this).Wait();
            return this.ConfigurationPtr.Get();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public Output<Object> InvokeAsync(Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor, IQueryContext context)
        {
            if (this.ConfigurationPtr == null)
            {
                this.SetConfigurationPtr(new Output<Object>());
            }
            context.InvokeAsync(progressMonitor, this);
            return this.ConfigurationPtr;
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
