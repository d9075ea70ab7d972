/*
 * Keeps an in-memory map from each document's key, as computed by
 * FullEmbedding.GetUniqueDocumentKey, to the document, so a document can be found again by that
 * string.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceClaim;

namespace Melmedex.Modeling.Core
{
    internal class DocumentTracker
    {
        public string Add(IDocument document)
        {
            string documentID = FullEmbedding.GetUniqueDocumentKey(document);
            // The indexer assignment means a second document with the same key replaces the first
            // rather than throwing.
            _allDocuments[documentID] = document;
            return documentID;
        }

        public void Remove(IDocument document)
        {
            string documentID = FullEmbedding.GetUniqueDocumentKey(document);
            _allDocuments.Remove(documentID);
        }

        public IDocument TryGetDocument(string docId)
        {
            // This guard is needed because Dictionary.TryGetValue throws on a null key; an unknown
            // id also yields null.
            if (docId is null)
            {
                return null;
            }
            _allDocuments.TryGetValue(docId, out IDocument document);
            return document;
        }

        public IEnumerable<IDocument> GetAllDocuments()
        {
            return _allDocuments.Select(pair => pair.Value);
        }

        public void Clear()
        {
            _allDocuments.Clear();
        }

        private readonly Dictionary<string, IDocument> _allDocuments =
            new Dictionary<string, IDocument>();
    }
}
