namespace Lorvalor.Client.DraraVex.Controls.PdfViewer
{
    /// <summary>
    /// Shows a DocumentViewerHeaderViewModel's entries as "key: value" rows.
    /// </summary>
    public partial class DocumentViewerHeader
    {
        public DocumentViewerHeader()
        {
            InitializeComponent();
        }
    }
}
