namespace Lorvalor.Client.DraraVex.ViewModel
{
    public class UnableToPrepareFileDialog : OkDialogControllerBase
    {
        public override string Title
        {
            get { return "Dokument nelze připravit"; }
        }

        public override string OkTitle
        {
            get { return "OK"; }
        }
    }
}
