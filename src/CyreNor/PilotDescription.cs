/*
 * Fills a pilot detail panel from a campaign pilot token: name, rank, a row of kill icons, a
 * stamina bar made of child images, the portrait and a list of trait rows. Kill icons are pooled
 * in _killIcons and reused across calls, while trait rows are destroyed and rebuilt each time.
 * Hide only deactivates the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CyreNor
{
    public class PilotDescription : MonoBehaviour
    {
        [SerializeField] private GameObject _masterContainer = null;
        [SerializeField] private TextMeshProUGUI _pilotNameText = null;
        [SerializeField] private TextMeshProUGUI _pilotRankText = null;
        [SerializeField] private Transform _pilotStaminaContainer = null;
        [SerializeField] private Image _pilotImage = null;
        [SerializeField] private Transform _pilotTraitsContainer = null;
        [SerializeField] private Transform _pilotTraitsPrefab = null;
        [SerializeField] private Transform _pilotKillsContainer = null;
        [SerializeField] private GameObject _pilotKillsPrefab = null;
        /// <summary>
        /// Pool of spawned kill icons. It only grows, and surplus icons are deactivated rather than
        /// destroyed.
        /// </summary>
        List<GameObject> _killIcons = new List<GameObject>();

        public void ShowPilotDescription(CampaignPilotToken pilotToken)
        {
            if (pilotToken == null)
            {
                return;
            }

            _masterContainer.SetActive(true);

            _pilotNameText.text = pilotToken._associatedPilot.Name;

            _pilotRankText.text = pilotToken._associatedPilot.Rank.ToString();

            GenerateKillIcons(pilotToken);

            float stamina = pilotToken.GetStaminaPercentage();

            // Scales the stamina to the bar's segment count. For example, a returned 0.5 becomes
            // 10, so children 0 to 9 turn white and the rest turn black.
            stamina *= 20f;

            for (int i = 0; i < _pilotStaminaContainer.childCount; i++)
            {
                if(i < stamina)
                {
                    _pilotStaminaContainer.GetChild(i).gameObject.GetComponent<Image>().color = Color.white;
                }
                else
                {
                    _pilotStaminaContainer.GetChild(i).gameObject.GetComponent<Image>().color = Color.black;

                }
            }

            _pilotImage.sprite = PrefabLibrary.Instance().LibraryData.RAFPilots_Sprites[pilotToken._associatedPilot.ImageID];

            ClearTraits();

            for (int i = 0; i < pilotToken._associatedPilot.Traits.Count; i++)
            {
                Transform trait = Instantiate(_pilotTraitsPrefab, _pilotTraitsContainer);

                // Child 0 of the trait prefab holds the icon, looked up in the trait library by
                // TraitID. Children 1 and 2 take the name and description straight from the loaded
                // definition.
                trait.GetChild(0).GetComponent<Image>().sprite = PilotTraitLibrary.GetTraitDefinitionViaID(pilotToken._associatedPilot.Traits[i].LoadedDefinition.TraitID).Icon;
                trait.GetChild(1).GetComponent<TextMeshProUGUI>().text = pilotToken._associatedPilot.Traits[i].LoadedDefinition.Name;
                trait.GetChild(2).GetComponent<TextMeshProUGUI>().text = pilotToken._associatedPilot.Traits[i].LoadedDefinition.Description;
            }
        }

        void GenerateKillIcons(CampaignPilotToken pilotToken)
        {
            // Computed before new icons are added, so it counts the pooled icons beyond the kill
            // total. It is negative when the pool is smaller.
            int toRemoveCount = _killIcons.Count - pilotToken._associatedPilot.Stats.Kills;
            for (int i = 0; i < pilotToken._associatedPilot.Stats.Kills; i++)
            {
                if (i < _killIcons.Count)
                {
                    _killIcons[i].gameObject.SetActive(true);
                }
                else
                {
                    var icon = Instantiate(_pilotKillsPrefab, _pilotKillsContainer);
                    // German pilots get the RAF icon and all others the Luftwaffe icon. The sprite
                    // is set only when an icon is created.
                    icon.GetComponent<Image>().sprite = pilotToken._associatedPilot.Nationality == NationType.German ? PrefabLibrary.Instance().LibraryData.RAFIcon : PrefabLibrary.Instance().LibraryData.LuftwaffeIcon;

                    _killIcons.Add(icon);
                }
            }

            // Hides the last toRemoveCount icons. For example, 5 pooled and 3 kills give
            // toRemoveCount 2, hiding indices 4 and 3. With 2 pooled and 4 kills the pool grows to
            // 4, toRemoveCount is -2 and nothing is hidden.
            for (int i = _killIcons.Count-1; i > _killIcons.Count-toRemoveCount-1 ; i--)
            {
                _killIcons[i].gameObject.SetActive(false);
            }
        }

        void ClearTraits()
        {
            for (int i = 0; i < _pilotTraitsContainer.childCount; i++)
            {
                Destroy(_pilotTraitsContainer.GetChild(i).gameObject);
            }
        }

        public void Hide()
        {
            _masterContainer.SetActive(false);
        }
    }
}
