namespace BramebexHHGenerator.Catcher
{
    using RendatoCardCatcher.Utils;

    /// <summary>
    /// Names a hand's file.
    /// </summary>
    internal interface IHandFileNamer
    {
        string GetOutputName(TableRunningInfo table);
    }
}
