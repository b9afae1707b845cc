/*
 * Supplies the Czech title and cancel caption for the PDF preparation progress display, and leaves
 * all other behaviour to ProgressControllerBase.
 */
using Lorvalor.Client.DraraVex.ViewModel;

namespace Lorvalor.Client.DraraVex.Controls.PdfViewer
{
    class PdfConvertProgressController : ProgressControllerBase
    {
        public override string Title
        {
            get { return "Příprava"; }
        }
        public override string CancelTitle
        {
            get { return "Zrušit přípravu"; }
        }

        public PdfConvertProgressController()
        {
        }
    }
}
