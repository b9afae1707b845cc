namespace Lorvalor.Client.DraraVex.Enums
{
    public enum PdfViewerType
    {
        Modern,
        Jalnotec
    }
}
