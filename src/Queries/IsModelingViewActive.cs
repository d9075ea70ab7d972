using Melmedex.Core.Commands;
using Melmedex.UI;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace Melmedex.Modeling.Core.Queries
{
    /// <summary>
    /// For testing only. Do not use.
    /// Query to determine whether or not the interactive modeling view is currently active in the GUI.
    /// </summary>
    [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
    [Query("IsModelingViewActive", Namespace = "Modeling", Exposure = Melmedex.Core.DataSpecs.ExposureLevel.Developer)]
    public class IsModelingViewActive : IQuery
    {
        public void Execute(IQueryContext context)
        {
            IsActive.Set(UIManager.Instance.GetActiveWorkspace().ActiveView.Name == "ModelingGraphicsView");
            return;
        }
        [Parameter(IsReturnValue = true)]
        public Output<bool> IsActive;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<bool> InvokeAsync(IQueryContext context)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            context.InvokeAsync(query);
            return IsActive_output;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static bool InvokeAndWait(IQueryContext context)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            var invokeConfiguration = new InvokeConfiguration { WillBeWaitedFor = true };
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return IsActive_output.Get();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<bool> InvokeAsync(IQueryContext context, Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            context.InvokeAsync(progressMonitor, query);
            return IsActive_output;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static bool InvokeAndWait(IQueryContext context, Melmedex.Core.ProgressMonitoring.IProgressMonitor progressMonitor)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            var invokeConfiguration = new InvokeConfiguration { WillBeWaitedFor = true, ProgressMonitor = progressMonitor };
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return IsActive_output.Get();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<bool> InvokeAsync(IQueryContext context, InvokeConfiguration invokeConfiguration)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            context.InvokeAsync(invokeConfiguration, query);
            return IsActive_output;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static bool InvokeAndWait(IQueryContext context, InvokeConfiguration invokeConfiguration)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            invokeConfiguration = invokeConfiguration.Clone();
            invokeConfiguration.WillBeWaitedFor = true;
            context.InvokeAsync(invokeConfiguration, query).Wait();
            return IsActive_output.Get();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<bool> InvokeAsync()
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            CurrentContext.AsQueryContext.InvokeAsync(query);
            return IsActive_output;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static bool InvokeAndWait()
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            var invokeConfiguration = new InvokeConfiguration { WillBeWaitedFor = true };
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query).Wait();
            return IsActive_output.Get();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static Output<bool> InvokeAsync(InvokeConfiguration invokeConfiguration)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query);
            return IsActive_output;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static bool InvokeAndWait(InvokeConfiguration invokeConfiguration)
        {
        IsModelingViewActive
            query
         = Create();
Output<bool> IsActive_output = new Output<bool>();query.SetIsActive(IsActive_output);
            invokeConfiguration = invokeConfiguration.Clone();
            invokeConfiguration.WillBeWaitedFor = true;
            CurrentContext.AsQueryContext.InvokeAsync(invokeConfiguration, query).Wait();
            return IsActive_output.Get();
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static IsModelingViewActive Create()
        {
            return new IsModelingViewActive();
        }
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public IsModelingViewActive SetIsActive(Output<bool> new_IsActive)
        {
            IsActive = new_IsActive;
            _arguments_.Add("IsActive");
            return this;
        }


        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public IEnumerable<string> _SpecifiedArguments_
        {
            get { return _argumentsList_; }
            set { _argumentsList_ = new List<string>(value); }
        }


        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public bool _IsArgListProcessed_;
        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        private List<string> _argumentsList_;

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        public static string _GetDocumentation_(string paramName)
        {
            if (paramName.Length == 0)
                return "<summary>\r\n For testing only. Do not use.\r\n Query to determine whether or not the interactive modeling view is currently active in the GUI.\r\n </summary>";
            return null;
        }

        [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
        private List<string> _arguments_ { get { if (_argumentsList_ == null) { _argumentsList_ = new List<string>(); } return _argumentsList_; } }
    }
}
