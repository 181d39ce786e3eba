/*
 * One observed slot: its index, object guid, quantity and a flag.
 */
namespace Exil.Coeur;

public readonly record struct Case(int Index, int Guid, int Quantite, bool Protegee);
