namespace Melmedex.Modeling.Core
{
    /// <summary>
    /// Hosted scripting capabilities.
    /// </summary>
    public interface IModelingHost
    {
        /// <summary>
        /// Script journal filename.
        /// </summary>
        string AimJournalFilename { get; set; }

        /// <summary>
        /// Embed script as text.
        /// </summary>
        bool InsertScriptText(string filename, string script);
    }
}
