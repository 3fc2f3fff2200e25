namespace DaldaNor.Models
{
    /// <summary>
    /// Stored in the Devis table. A quote has the shape of a procedure: the same fields, keyed by
    /// PlanId, with a unique Nom and its PDF in NomFichier.
    /// </summary>
    [SQLite.Table("Devis")]
    public class Devis : Procedure
    {
    }
}
