/*
 * Chooses the first- and last-name tables for a nation, then treats their pairings as one grid
 * numbered from 0 to first × last − 1, so a single random index names a pilot and a wrap-around
 * scan from it checks every pairing at most once. The tables are static and shared by every
 * instance. namesToAvoid is only read, never changed, so keeping names unique across calls is up
 * to the caller adding each result to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Gives a random "First Last" pilot name common for the nation in 1940, skipping the names to
    /// avoid while any combination is free.
    /// </summary>
    public class PilotNameGenerator
    {
        /// <summary>
        /// Also serves every nation without its own case in the switch below; 30 first names by 38
        /// last names give 1140 pilots.
        /// </summary>
        private static readonly string[] _britishFirstNames =
        {
            "John", "William", "James", "George", "Thomas", "Robert", "Arthur", "Frederick", "Charles", "Henry",
            "Albert", "Edward", "Harold", "Alfred", "Ernest", "Walter", "Richard", "Peter", "Kenneth", "Douglas",
            "Ronald", "Leslie", "Stanley", "Dennis", "Geoffrey", "Eric", "Donald", "Alan", "Michael", "Hugh"
        };

        private static readonly string[] _britishLastNames =
        {
            "Smith", "Jones", "Williams", "Taylor", "Brown", "Davies", "Evans", "Wilson", "Thomas", "Johnson",
            "Roberts", "Robinson", "Thompson", "Wright", "Walker", "White", "Edwards", "Hughes", "Green", "Hall",
            "Lewis", "Harris", "Clarke", "Jackson", "Wood", "Turner", "Martin", "Cooper", "Hill", "Ward",
            "Morris", "Moore", "Baker", "Harrison", "King", "Morgan", "Allen", "Parker"
        };

        private static readonly string[] _polishFirstNames =
        {
            "Jan", "Stanislaw", "Jozef", "Tadeusz", "Jerzy", "Wladyslaw", "Kazimierz", "Zbigniew", "Henryk", "Witold",
            "Marian", "Stefan", "Boleslaw", "Mieczyslaw", "Waclaw", "Zdzislaw", "Eugeniusz", "Ludwik", "Antoni", "Franciszek",
            "Czeslaw", "Bronislaw", "Wojciech", "Andrzej", "Aleksander"
        };

        private static readonly string[] _polishLastNames =
        {
            "Nowak", "Kowalski", "Wisniewski", "Wojcik", "Kowalczyk", "Kaminski", "Lewandowski", "Zielinski", "Szymanski", "Wozniak",
            "Dabrowski", "Kozlowski", "Jankowski", "Mazur", "Kwiatkowski", "Krawczyk", "Piotrowski", "Grabowski", "Nowakowski", "Pawlowski",
            "Michalski", "Nowicki", "Adamczyk", "Dudek", "Zajac", "Wieczorek", "Jablonski", "Krol", "Majewski", "Olszewski"
        };

        private static readonly string[] _germanFirstNames =
        {
            "Hans", "Heinrich", "Karl", "Walter", "Wilhelm", "Friedrich", "Otto", "Hermann", "Werner", "Kurt",
            "Helmut", "Gunther", "Ernst", "Rudolf", "Josef", "Paul", "Herbert", "Gerhard", "Erich", "Fritz",
            "Heinz", "Horst", "Wolfgang", "Joachim", "Georg", "Alfred", "Johann", "Franz", "Max", "Rolf"
        };

        private static readonly string[] _germanLastNames =
        {
            "Schmidt", "Schneider", "Fischer", "Weber", "Meyer", "Wagner", "Becker", "Schulz", "Hoffmann", "Koch",
            "Richter", "Klein", "Wolf", "Schroeder", "Neumann", "Schwarz", "Zimmermann", "Braun", "Krueger", "Hofmann",
            "Hartmann", "Lange", "Schmitt", "Krause", "Lehmann", "Schulze", "Maier", "Koehler", "Herrmann", "Koenig",
            "Huber", "Kaiser", "Fuchs", "Peters", "Lang"
        };

        private static readonly string[] _newZealandFirstNames =
        {
            "Ian", "Colin", "Keith", "Bruce", "Neville", "Graham", "Malcolm", "Alistair", "Murray", "Gordon",
            "Bryan", "Trevor", "Allan", "Ross", "Noel", "Maurice", "Desmond", "Clive", "Lloyd", "Jack",
            "John", "James", "William", "Robert", "David"
        };

        private static readonly string[] _newZealandLastNames =
        {
            "Smith", "Wilson", "Thompson", "Anderson", "Campbell", "Stewart", "Robertson", "Mackenzie", "Murray", "Reid",
            "Scott", "Young", "Cameron", "McDonald", "Fraser", "Hamilton", "Kerr", "Mitchell", "Grant", "Paterson",
            "Morrison", "Watson", "Harvey", "Brown", "Taylor"
        };

        /// <summary>
        /// The first pick is random; if it is taken, the following combinations are tried in turn.
        /// When every combination is taken, the first pick is returned anyway.
        /// </summary>
        public string GenerateName(NationType nationality, List<string> namesToAvoid = null)
        {
            string[] firstNames;
            string[] lastNames;
            // Any NationType value without a case here gets the British tables.
            switch (nationality)
            {
                case NationType.Polish:
                    firstNames = _polishFirstNames;
                    lastNames = _polishLastNames;
                    break;
                case NationType.German:
                    firstNames = _germanFirstNames;
                    lastNames = _germanLastNames;
                    break;
                case NationType.New_Zealand:
                    firstNames = _newZealandFirstNames;
                    lastNames = _newZealandLastNames;
                    break;
                default:
                    firstNames = _britishFirstNames;
                    lastNames = _britishLastNames;
                    break;
            }

            // Every first name pairs with every last name, e.g. Polish 25 × 30 = 750 names. Each
            // table must hold at least one name: with an empty one count is 0, the loop never runs
            // and the fallback below divides by zero.
            int count = firstNames.Length * lastNames.Length;
            // Unity's int Range excludes its maximum, so start is a valid index from 0 to count −
            // 1.
            int start = Random.Range(0, count);
            // Visits each index once, from start and wrapping past the end, so a free name is
            // found whenever one exists; each step runs a linear Contains over namesToAvoid.
            for (int i = 0; i < count; i++)
            {
                int index = (start + i) % count;
                // The remainder picks the first name and the quotient the last name. British
                // example, index 65: 65 % 30 = 5 gives Robert and 65 / 30 = 2 gives Williams, so
                // Robert Williams. Because index < count, the quotient stays inside lastNames
                // (1139 / 30 = 37, the last of 38).
                string name = firstNames[index % firstNames.Length] + " " + lastNames[index / firstNames.Length];
                // The match is exact and case-sensitive, so an entry differing in case or spacing
                // does not block a name; a null list accepts the first pick.
                if (namesToAvoid == null || !namesToAvoid.Contains(name))
                {
                    return name;
                }
            }
            // Decoded the same way as in the loop, so the result is a name already in
            // namesToAvoid.
            return firstNames[start % firstNames.Length] + " " + lastNames[start / firstNames.Length];
        }
    }
}
