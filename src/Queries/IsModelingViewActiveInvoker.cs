using Melmedex.Core.Commands;
using System.CodeDom.Compiler;

namespace Melmedex.Modeling.Core.Queries
{
    [GeneratedCode("Melmedex.Core.CodeGeneration", "0.0")]
    public class IsModelingViewActiveInvoker
    {
        public static Output<bool> InvokeAsync(IQueryContext context)
        {
        var query = Create();
        Output<bool>
            IsActive_output 
         = new Output<bool>();query.SetIsActive(IsActive_output);
            context.InvokeAsync(Name, query._args);
            return IsActive_output;
        }

        public static bool InvokeAndWait(IQueryContext context)
        {
        var query = Create();
        Output<bool>
            IsActive_output 
         = new Output<bool>();query.SetIsActive(IsActive_output);
            context.InvokeAsync(Name, query._args).Wait();
            return IsActive_output.Get();
        }

        public static IsModelingViewActiveInvoker Create()
        {
            return new IsModelingViewActiveInvoker();
        }

        public IsModelingViewActiveInvoker SetIsActive(Output<bool> IsActive)
        {
            _args["IsActive"] = IsActive;
            return this;
        }

        private ArgumentDictionary _args = new ArgumentDictionary();

        public static string Name = "IsModelingViewActive";
    }
}
