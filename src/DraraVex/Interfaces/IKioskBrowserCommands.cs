namespace Lorvalor.Client.DraraVex.Interfaces
{
    public interface IKioskBrowserCommands
    {
    }
}
