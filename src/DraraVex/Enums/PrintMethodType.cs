namespace Lorvalor.Client.DraraVex.Enums
{
    public enum PrintMethodType
    {
        Cef,
        Ie
    }
}
