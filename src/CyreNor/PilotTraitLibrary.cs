/*
 * Turns a serialized list of trait assets into trait definitions once, when the persistent
 * singleton wakes, and serves them through static accessors on Instance. Each call hands out new
 * PilotTrait objects, built either from every loaded definition or from the player-selectable
 * asset list. A definition can also be looked up by its trait ID.
 */
using UnityEngine;
using System.Collections.Generic;
using CyreNor;

namespace CyreNor
{
    public class PilotTraitLibrary : PersistentSingleton< PilotTraitLibrary>
    {        
        private List<PilotTraitDefinition> _traitDefinitions = new List<PilotTraitDefinition>();
        /// <summary>
        /// Before Awake runs, this is the empty list created at field initialization.
        /// </summary>
        public static List<PilotTraitDefinition> TraitsDefinitions => Instance._traitDefinitions;
        
        public static List<PilotTrait> GetAllPilotTraits()
        {
            List<PilotTrait> traits = new List<PilotTrait>();

            foreach (PilotTraitDefinition pDef in TraitsDefinitions)
            {
                var pTrait = new PilotTrait( pDef );
                traits.Add( pTrait );
            }
                        
            return traits;
        }



        [SerializeField] List<PilotTrait_ScriptObj> _savedTraitObjects;

        [SerializeField] List<PilotTrait_ScriptObj> _availableTraitObjects;
        //Store a list of traits available for players to choose  during selection
        public List<PilotTrait_ScriptObj> AvailableTraitObjects { get => _availableTraitObjects; set => _availableTraitObjects = value; }

        protected override void Awake()
        {
            // The base singleton setup runs before any traits are loaded.
            base.Awake();
            
            string thisString = "Traits Loaded: \n";
            List<PilotTraitDefinition> tempDefs = new List<PilotTraitDefinition>();
            foreach( PilotTrait_ScriptObj pTrait_spo in _savedTraitObjects  )
            {
                PilotTraitDefinition newDef = new PilotTraitDefinition();
                newDef = pTrait_spo.ToDefinition();
                tempDefs.Add( newDef );
                thisString += newDef.Name + ", ID: " + newDef.TraitID +"\n"; 
            }

            // The definitions list is replaced as a whole, so each Awake rebuilds it from
            // _savedTraitObjects rather than appending to it.
            _traitDefinitions = tempDefs;
            Debug.Log( thisString );
        }

        public List<PilotTrait> GetAvailablePilotTraits()
        {
            List<PilotTrait> traits = new List<PilotTrait>();

            // The assets are converted on every call, so each returned trait wraps a newly built
            // definition.
            foreach (PilotTrait_ScriptObj pDef in AvailableTraitObjects)
            {
                var pTrait = new PilotTrait( pDef.ToDefinition() );
                traits.Add( pTrait );
            }
                        
            return traits;
        }


        /// <summary>
        /// A linear search that returns the first definition with a matching ID. If none matches,
        /// it returns an empty new definition instead of null, and the log then shows that
        /// definition's default name and ID.
        /// </summary>
        public static PilotTraitDefinition GetTraitDefinitionViaID( string traitID)
        {
            string thisString = "Requesting Trait ID: " + traitID +"\n";
            PilotTraitDefinition def = new PilotTraitDefinition();

            foreach (PilotTraitDefinition pDef in TraitsDefinitions)
            {
                if (pDef.TraitID == traitID)
                {
                    def = pDef;
                    break;
                }
            }
            thisString += "Def Delivered: " + def.Name + ", ID: "+ def.TraitID; 
            Debug.Log( thisString );
            return def;
        }
    
    }
}
