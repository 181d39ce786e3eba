// Stand-in only: item prefabs of the game read from a table, for the example host and the tests
// (one line an item: internal name, guid, shown name, ItemCategory flags, ItemType, stack size).
using System;
using System.IO;
using ProjectM;

namespace Banc
{
    public static partial class Hote
    {
        /// <summary>Ajoute au jeu les objets d'un fichier TSV ; les lignes en « # » sont des commentaires.</summary>
        public static int ChargerObjets(string chemin)
        {
            var n = 0;
            foreach (var ligne in File.ReadAllLines(chemin))
            {
                if (ligne.Length == 0 || ligne.StartsWith("#", StringComparison.Ordinal)) continue;
                var c = ligne.Split('\t');
                AjouterObjet(c[0], int.Parse(c[1]), c[2], Enum.Parse<ItemCategory>(c[3]), Enum.Parse<ItemType>(c[4]), int.Parse(c[5]));
                n++;
            }
            return n;
        }
    }
}
