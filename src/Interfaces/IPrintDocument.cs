namespace DaldaNor.Interfaces
{
    /// <summary>
    /// A record whose PDF file (in documents/) can be shown and printed.
    /// </summary>
    public interface IPrintDocument
    {
        string NomFichier { get; set; }
    }
}
