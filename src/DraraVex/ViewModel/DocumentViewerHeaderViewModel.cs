/*
 * The document metadata shown above the first page, one key/value entry each.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lorvalor.Client.DraraVex.ViewModel
{
    public class DocumentViewerHeaderViewModel
    {
        public List<KeyValuePair<string, string>> Entries { get; private set; }

        public static DocumentViewerHeaderViewModel FromMetadata(Dictionary<string, string> metadata)
        {
            return new DocumentViewerHeaderViewModel { Entries = metadata.ToList() };
        }
    }
}
