/*
 * Runs a draft screen where two separate resource pools are spent to buy aircraft and hire pilots
 * for the current squadron. Start picks the token lists, tops each up with generated tokens to the
 * campaign definition's presented counts, and builds one clickable icon per token. A click either
 * buys a token and replaces it with a new random one, or toggles it into and out of the squadron
 * with a refund, depending on _substitutesBoughtTokens. Unless the screen is random-only, closing
 * it fills the empty pilot slots with random level-1 pilots and switches to the section assignment
 * view.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class CampaignTokenAcquisitionManager : MonoBehaviour
    {
        /// <summary>
        /// When true, Start keeps the empty local lists instead of the campaign's stored ones and
        /// adds no close-button handler.
        /// </summary>
        [SerializeField] private bool _onlyGeneratesRandomTokens;
        /// <summary>
        /// Chooses the click behaviour. True removes bought tokens from the offer and replaces them
        /// with new random ones. False leaves them listed so a second click can undo the purchase
        /// for a refund. It also changes which pilot cap TryHirePilotToken checks.
        /// </summary>
        [SerializeField] private bool _substitutesBoughtTokens;
        /// <summary>
        /// Start may replace these with the campaign data's own list objects; after that, tokens
        /// added or removed here also change the campaign data.
        /// </summary>
        private List<CampaignPilotToken> availablePilotsForHire = new List<CampaignPilotToken>();
        private List<SquadronAircraftData> availableAircraftForPurchase = new List<SquadronAircraftData>();

        /// <summary>
        /// Both pools start at zero. In this class they shrink on each successful purchase or hire
        /// and grow only through the refunds in the icon click handlers.
        /// </summary>
        private float _aircraftPurchaseResource;
        private float _pilotHiringResource;

        [SerializeField] private GameObject _aircraftPurchaseIconPrefab;
        [SerializeField] private GameObject _pilotHireIconPrefab;

        [SerializeField] private Transform _pilotHireIconContainer;
        [SerializeField] private Transform _aircraftPurchaseIconContainer;

        [SerializeField] private Button _closeWindowButton;
        [SerializeField] private CampaignSectionAssignment _sectionAssignment;

        public List<CampaignPilotToken> AvailablePilotsForHire => availablePilotsForHire;

        public List<SquadronAircraftData> AvailableAircraftForPurchase => availableAircraftForPurchase;

        public void Start()
        {
            if (!_onlyGeneratesRandomTokens)
            {
                // Assigning these lists shares them rather than copying them, so the top-up tokens
                // added below persist in the campaign data.
                availableAircraftForPurchase = PersistentSingleton<CampaignManager>.Instance.CampaignData.AvailableAircraftTokens;
                availablePilotsForHire = PersistentSingleton<CampaignManager>.Instance.CampaignData.AvailablePilotTokens;

                _closeWindowButton.onClick.AddListener(FillSquadronWithRandomPilots);
            }

            // These are target counts. Generation only adds tokens, so lists already at or above a
            // target are left as they are.
            int inducedPilots = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.PresentedDraftPilots;
            int inducedAircraft = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.PresentedDraftAircraft;

            if (availablePilotsForHire.Count < inducedPilots)
            {
                // Example: with 5 presented pilots and 2 stored, three tokens are generated at the
                // campaign's presented draft level.
                int differenceCount = inducedPilots - availablePilotsForHire.Count;
                for (int i = 0; i < differenceCount; i++)
                {
                    CampaignPilotToken newAvailablePilotToken = GenerateNewAvailablePilotToken(PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.PresentedDraftPilotsLevel);
                    availablePilotsForHire.Add(newAvailablePilotToken);
                }
            }
            if (availableAircraftForPurchase.Count < inducedAircraft)
            {
                int differenceCount = inducedAircraft - availableAircraftForPurchase.Count;
                for (int i = 0; i < differenceCount; i++)
                {
                    SquadronAircraftData newAvailableAircraftToken = GenerateNewAvailableAircraftToken();
                    availableAircraftForPurchase.Add(newAvailableAircraftToken);
                }
            }

            // Icons are built after the top-up so the generated tokens get icons too.
            for (int i = 0; i < availablePilotsForHire.Count; i++)
            {
                GenerateIconForPilotToken(availablePilotsForHire[i]);
            }

            for (int i = 0; i < availableAircraftForPurchase.Count; i++)
            {
                GenerateIconForAircraftToken(availableAircraftForPurchase[i]);
            }
        }

        private void FillSquadronWithRandomPilots()
        {
            // A full or overfilled roster makes this zero or negative, so the loop adds nobody.
            // Example: a max of 12 with 9 pilots adds three.
            int pilotsNeededToCompleteRoster = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.MaxPilotCount - PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.SquadronPilots.Count;
            for (int i = 0; i < pilotsNeededToCompleteRoster; i++)
            {
                int level = 1;
                PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.AddPilot(GenerateNewAvailablePilotToken(level));
            }

            // Shows the section assignment view and hides this window.
            _sectionAssignment.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Generates and sets up UI icon for aircraft token.
        /// </summary>
        /// <param name="aircraftToken">Aircraft campaign token for which icon is to be generated.</param>
        private void GenerateIconForAircraftToken(SquadronAircraftData aircraftToken)
        {
            // Child 0 of the prefab must hold the label; the first Button found under the icon
            // takes clicks.
            GameObject icon = Instantiate(_aircraftPurchaseIconPrefab, _aircraftPurchaseIconContainer);
            icon.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = aircraftToken.airframeType.ToString();
            Button buttonComponent = icon.GetComponentInChildren<Button>();

            // The lambda captures this token, icon and button, so each icon acts only on its own
            // token.
            buttonComponent.onClick.AddListener(() =>
            {
                //This bit means that you can only purchase once.
                if (_substitutesBoughtTokens)
                {
                    if (TryPurchaseAircraftToken(aircraftToken))
                    {
                        // A successful purchase has already taken the token off the offer, so a
                        // new random token and its icon take its place and the old icon is
                        // destroyed.
                        SquadronAircraftData newAvailableAircraftToken = GenerateNewAvailableAircraftToken();
                        availableAircraftForPurchase.Add(newAvailableAircraftToken);
                        GenerateIconForAircraftToken(newAvailableAircraftToken);

                        Destroy(icon.gameObject);
                    }
                }
                else
                {
                    // Clicking an aircraft already in the squadron gives back its cost, removes it
                    // by serial number and resets the button.
                    if (!PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetAircraftsAsList().Contains(aircraftToken))
                    {
                        // The button turns green and reads "Bought" only on success; a failed
                        // purchase leaves it unchanged.
                        if (TryPurchaseAircraftToken(aircraftToken))
                        {
                            buttonComponent.GetComponentInChildren<TextMeshProUGUI>().text = "Bought";
                            buttonComponent.image.color = Color.green;
                        }
                    }
                    else
                    {
                        PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.RemoveAircraft(aircraftToken.AircraftSerialNumber);
                        _aircraftPurchaseResource += aircraftToken.Cost;
                        buttonComponent.GetComponentInChildren<TextMeshProUGUI>().text = "Purchase";
                        buttonComponent.image.color = Color.white;
                    }
                }
            });
        }

        /// <summary>
        /// Generates and sets up UI icon for pilot token.
        /// </summary>
        /// <param name="pilotToken">Pilot campaign token for which icon is to be generated.</param>
        private void GenerateIconForPilotToken(CampaignPilotToken pilotToken)
        {
            GameObject icon = Instantiate(_pilotHireIconPrefab, _pilotHireIconContainer);
            icon.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = pilotToken._associatedPilot.Name;
            // Shows only the first trait, so every pilot token shown here needs at least one
            // trait.
            icon.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "Trait: " + pilotToken._associatedPilot.Traits[0].Name;
            Button buttonComponent = icon.GetComponentInChildren<Button>();

            buttonComponent.onClick.AddListener(() =>
            {
                //This bit means that you can only hire once.
                if (_substitutesBoughtTokens)
                {
                    if (TryHirePilotToken(pilotToken))
                    {
                        // Replacement pilots are always level 1, not the presented draft level
                        // that Start uses.
                        int level = 1; 
                        CampaignPilotToken newAvailablePilotToken = GenerateNewAvailablePilotToken(level);
                        availablePilotsForHire.Add(newAvailablePilotToken);
                        GenerateIconForPilotToken(newAvailablePilotToken);

                        Destroy(icon.gameObject);
                    }
                }
                else
                {
                    if (!PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.GetPilotsAsList().Contains(pilotToken))
                    {
                        if (TryHirePilotToken(pilotToken))
                        {
                            // The label and colour change only when the hire succeeds.
                            buttonComponent.GetComponentInChildren<TextMeshProUGUI>().text = "Hired";
                            buttonComponent.image.color = Color.green;
                        }
                    }
                    else
                    {
                        // Removing a hired pilot gives back the pilot's cost.
                        PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.RemovePilot(pilotToken);
                        _pilotHiringResource += pilotToken._cost;
                        buttonComponent.GetComponentInChildren<TextMeshProUGUI>().text = "Hire";
                        buttonComponent.image.color = Color.white;
                    }
                }
            });
        }

        /// <summary>
        /// Attempts to purchase aircraft token by spending squadron's credit equal to aircraft's cost.
        /// </summary>
        /// <param name="aircraftToken">Aircraft campaign token that is to be purchased.</param>
        /// <returns>True if purchase has been successful, false otherwise.</returns>
        public bool TryPurchaseAircraftToken(SquadronAircraftData aircraftToken)
        {
            bool purchaseSucceded = false;
            // Only tokens on offer can be bought. In toggle mode bought tokens stay on offer,
            // which is what lets a refunded token be bought again.
            if (!availableAircraftForPurchase.Contains(aircraftToken))
            {
                Debug.LogError($"Aircraft is not available for purchase.");
                return false;
            }
            // When the squadron already holds MaxAircraftCount aircraft, this returns false
            // without logging anything.
            if (PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.SquadronAircraft.Count < PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.MaxAircraftCount)
            {
                // An equal cost is allowed; for example, a pool of 10 buying a token that costs 4
                // leaves 6.
                if (_aircraftPurchaseResource >= aircraftToken.Cost)
                {
                    _aircraftPurchaseResource -= aircraftToken.Cost;
                    if (_substitutesBoughtTokens)
                    {
                        // In toggle mode the token stays listed so its icon can refund it later.
                        availableAircraftForPurchase.Remove(aircraftToken);
                    }
                    PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.AddAircraft(aircraftToken);
                    purchaseSucceded = true;
                }
                else
                {
                    Debug.LogError($"Not enough resource for aircraft purchase");
                }
            }
            return purchaseSucceded;
        }

        /// <summary>
        /// Attempts to hire pilot by spending squadron's credit equal to pilot's cost.
        /// </summary>
        /// <param name="pilotToken">Pilot campaign token that is to be hired.</param>
        /// <returns>True if hiring has been successful, false otherwise.</returns>
        public bool TryHirePilotToken(CampaignPilotToken pilotToken)
        {
            bool hiringSucceded = false;
            if (!availablePilotsForHire.Contains(pilotToken))
            {
                Debug.LogError($"Pilot isn't available for hire.");
                return false;
            }

            // The cap depends on the mode. Substituting mode compares the pilot count with
            // MaxPilotCount; toggle mode compares it with DraftChosenPilots. For example, with
            // DraftChosenPilots 4 and four pilots already hired, the hire is refused.
            if ((PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.SquadronPilots.Count < 
                PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.MaxPilotCount && _substitutesBoughtTokens) || 
                (!_substitutesBoughtTokens && PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.SquadronPilots.Count <
                PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.DraftChosenPilots))
            {
                // Same rule as for aircraft: the pilot pool must be at least the cost, and the
                // cost is subtracted only on success.
                if (_pilotHiringResource >= pilotToken._cost)
                {
                    _pilotHiringResource -= pilotToken._cost;
                    if (_substitutesBoughtTokens)
                    {
                        availablePilotsForHire.Remove(pilotToken);
                    }
                    PersistentSingleton<SquadronManager>.Instance.CurrentSquadron.AddPilot(pilotToken);
                    hiringSucceded = true;
                }
                else
                {
                    Debug.LogError($"Not enough resource for pilot hiring");
                }
            }
            else
            {
                Debug.LogError($"Max pilot capacity reached");
            }
            return hiringSucceded;
        }

        /// <summary>
        /// Creates an instance of SquadronAircraftData with random type from those that are passed in the array below.
        /// </summary>
        /// <returns>SquadronAircraftData instance with random type that is chosen from those passed in the array.</returns>
        public SquadronAircraftData GenerateNewAvailableAircraftToken()
        {
            // Repeated entries weight the draw. Spitfire and Hurricane each fill two of four
            // slots, so each comes up half the time; the second list holds only Me109.
            int[] _royalAirforceTypes = new int[] //This is not elegant - fighter types from Airframes enum.
            {
                (int)AirframeType.Spitfire,
                (int)AirframeType.Spitfire,
                (int)AirframeType.Hurricane,
                (int)AirframeType.Hurricane,
            };
            int[] _luftwaffeTypes = new int[]
            {
                (int)AirframeType.Me109,
                (int)AirframeType.Me109,
                (int)AirframeType.Me109,
            };
            // Any campaign air force other than RoyalAirForce draws from the second list.
            int[] airframesAvailable = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.CampaignAirforce == AirForceType.RoyalAirForce ? _royalAirforceTypes : _luftwaffeTypes;
            // With int arguments Random.Range excludes the upper bound, so the index always stays
            // inside the array.
            int randomAirframeIndex = Random.Range(0, airframesAvailable.Length);
            int randomAirframe = airframesAvailable[randomAirframeIndex];
            SquadronAircraftData newAircraft = new SquadronAircraftData(string.Empty, (AirframeType)randomAirframe, null, null);

            return newAircraft;
        }

        /// <summary>
        /// Creates an instance of CampaignPilotToken with random nationality either being RoyalAirforce or Lufwuaffe, depending on the chosen campaign.
        /// </summary>
        /// <param name="pilotLevel">Pilot experience level.</param>
        /// <returns>CampaignPilotToken instance with random nationality.</returns>
        public CampaignPilotToken GenerateNewAvailablePilotToken(int pilotLevel)
        {
            // RoyalAirForce campaigns get British pilots; every other air force gets German ones.
            NationType chosenNation = PersistentSingleton<CampaignManager>.Instance.CampaignData._campaignDefinition.CampaignAirforce == AirForceType.RoyalAirForce ? NationType.British : NationType.German;
            CampaignPilotToken newPilotToken = new CampaignPilotToken(chosenNation, pilotLevel);
            return newPilotToken;
        }
    }
}
