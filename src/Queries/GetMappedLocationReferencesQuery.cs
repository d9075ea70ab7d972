using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Study.Core.ExtensionMethods;
using SpaceClaim;
using SpaceClaim.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmedex.Modeling.Core.Queries
{
    /// <summary>
    /// Converts from monikerLabels to AIM ids
    /// Command window example: modeling1.GetMappedLocationReferences(["ExampleMonikerLabel"])
    /// </summary>
    [Query("GetMappedLocationReferences", Namespace = "Modeling",
        Exposure = Melmedex.Core.DataSpecs.ExposureLevel.Documented)]
    [DataEntityMethodForJournaling("Melmedex.Study.Addin.Addin:Study", "UserObject", "GetMappedLocationReferences")]
    public class GetMappedLocationReferencesQuery : IQuery
    {
        /// <param name="ModelingAnchorDRef">The modeling anchor data reference to query.</param>
        [Parameter]
        public DataReference ModelingAnchorDRef;

        /// <param name="MonikerLabels">The monikerLabels</param>
        [Parameter]
        public IEnumerable<string> MonikerLabels;

        /// <param name="LocationIds">CodeGen is broken, a list is required as return type</param>
        [Parameter(IsReturnValue = true)]
        public Output<List<ulong>> LocationIds;

        /// <summary>
        /// Logic for GetMappedLocationReferences
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IQueryContext context)
        {
            // Labels resolve against the active window's document, so the query reads whichever
            // model is open there, not the one behind the anchor.
            var document = ((IHostWindow)FullEmbedding.ActiveWindow).Document;

            // get the list of references from the monikers
            var topologyReferences = FullEmbedding.GetTopologyReferencesFromMonikerStrings(document, MonikerLabels);

            // get the modeling server
            var bound = ModelingAnchorDRef.TryBind(out Melmedex.Study.Services.Controls.Modeling.Modeling server);

            // A reference that is not a modeling server ends the query with an error before any
            // conversion, so LocationIds is never set in that case.
            if (!bound)
            {
                throw new ArgumentException($"Anchor is not of type {typeof(Melmedex.Study.Services.Controls.Modeling.Modeling)}");
            }

            // convert the references to AIM ids
            var locationIds = server
                .ConvertModelManagerIdsToAimIds(topologyReferences.Select(r => r.ReferenceId).ToList())
                .Select(i => Convert.ToUInt64(i)).ToList();
            // The result is a List because the generated bindings need a list return type; each id
            // is widened with Convert.ToUInt64, which throws on negative or out-of-range values.
            LocationIds.Set(locationIds);
        }
    }
}
