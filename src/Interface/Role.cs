namespace Exil.Interface
{
    /// <summary>Le rôle d'un texte, qui choisit sa police (voir <see cref="Polices.De"/>).</summary>
    internal enum Role
    {
        Titre,
        Texte,
        Gras,
    }
}
