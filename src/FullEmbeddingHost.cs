/*
 * Adapts an IModelingHost to IFullEmbeddingHost by forwarding the journal filename property and
 * script insertion straight to the wrapped host.
 */
using SpaceClaim;

namespace Melmedex.Modeling.Core
{
    public class FullEmbeddingHost : IFullEmbeddingHost
    {
        private readonly IModelingHost _modelingHost;

        /// <summary>
        /// This is an explicit implementation, so it is reachable only through an
        /// IFullEmbeddingHost reference.
        /// </summary>
        string IFullEmbeddingHost.AimJournalFilename
        {
            get => _modelingHost.AimJournalFilename;
            set => _modelingHost.AimJournalFilename = value;
        }
        public FullEmbeddingHost(IModelingHost modelingHost)
        {
            _modelingHost = modelingHost;
        }

        public bool InsertScriptText(string filename, string script)
        {
            return _modelingHost.InsertScriptText(filename, script);
        }
    }
}
