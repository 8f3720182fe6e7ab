namespace CyreNor
{
    /// <summary>
    /// This class stores all the progression data the pilot has been through. This concerns mostly of promotions and trait points which they can get per promotion.
    /// </summary>
    [System.Serializable]
    public class PilotProgression
    {
        public PilotProgression.Decorations _decorations;
        public int _pilotLevel;
        public int _traitPoints;

        /// <summary>
        ///     How much trait points you get per level up.
        /// </summary>
        public const int TRAIT_POINTS_PER_LEVEL = 2;

        /// <summary>
        ///     Pilot progression constructor.
        /// </summary>
        public PilotProgression()
        {
            //Initialise pilot starting level to 0.
            _pilotLevel = 0;
            _traitPoints = 0;
            _decorations = new PilotProgression.Decorations();
        }

        public void LevelUp()
        {
            // Steps to the next Rank member with no upper bound, so going past the last member
            // yields an unnamed value.
            _decorations._rank += 1;
        }

        /// <summary>
        /// A container class that contains all the decorations the pilot has. Elements of this include:
        ///     <list type="table|number|">
        ///     <item>
        ///         <term>Rank</term>
        ///         <description>The rank of the pilot container a value from the Rank enum.</description>
        ///     </item>
        /// </list>
        /// </para>For more information, see the documentation in <see cref="Rank"/>.  
        /// </summary>
        [System.Serializable]
        public class Decorations
        {
            /// <summary>
            /// The rank of the pilot. A value from the Rank enum.
            /// </summary>
            public Rank _rank;

            /// <summary>
            /// Returns a string representation of the of <see cref="CyreNor.Rank"/> enum member. 
            /// 
            /// Inserts a space before each upper case letter after the first,
            /// which allows the enums to read as a more human text. (a bit of formatting). 
            /// 
            /// </summary>
            /// <returns>More readable version of the enum.</returns>
            public string GetRankName()
            {
                //Use the enum name, split into words, to return a pretty string.
                var name = _rank.ToString();
                // Each inserted space shifts the remaining letters right in name, so index i in
                // the original string points one character earlier in name per space already
                // added. The insert position only matches for the first capital after index 0.
                for (int i = 1; i < _rank.ToString().Length; i++)
                {
                    if (char.IsUpper(_rank.ToString()[i]))
                    {
                        name = name.Insert(i, " ");
                    }
                }
                return name;
            }
            
            /// <summary>
            /// Default constructor fo the class.
            /// Initialises all members as default.
            /// </summary>
            public Decorations()
            {
                // New pilots start at PilotOfficer, not at the enum's default value.
                _rank = Rank.PilotOfficer;
            }
        };
    }
}
