namespace BramebexHHGenerator.Catcher
{
    /// <summary>
    /// The base of the table readers.
    /// </summary>
    internal abstract class TableInfoBase
    {
    }
}
