/*
 * Swaps the camera's post-processing profile whenever the airspace mode changes, using a copy of
 * the profile set for that mode, then refreshes the scrub vignette.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

namespace CyreNor
{
    public class PostProcessingProfileAirspaceModeSwitcher : MonoBehaviour
    {
        [Header("Reference")]
        [SerializeField] private PostProcessingBehaviour _postProcessingBehaviour;
        [SerializeField] private ScrubVignette _scrubVignette;

        [Header("Profiles")]
        [SerializeField] protected PostProcessingProfile _profilePreview = null;
        [SerializeField] protected PostProcessingProfile _profileLive = null;
        [SerializeField] protected PostProcessingProfile _profileReview = null;
        [SerializeField] protected PostProcessingProfile _profileObserve = null;
        [SerializeField] protected PostProcessingProfile _profileInactive = null;
        [SerializeField] protected PostProcessingProfile _profileEdit = null;
        [SerializeField] protected PostProcessingProfile _profileMultiplayerDeployment = null;
        [SerializeField] protected PostProcessingProfile _profilePostmatch = null;


        void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so mode changes before Start are not
            // seen and a destroyed switcher is no longer called.
            Airspace.OnAirspaceModeChanged += Airspace_OnAirspaceModeChanged;
        }

        private void OnDestroy()
        {
            Airspace.OnAirspaceModeChanged -= Airspace_OnAirspaceModeChanged;
        }
        
        private void Airspace_OnAirspaceModeChanged(AirspaceMode mode)
        {
            switch (mode)
            {
                case AirspaceMode.Preview:

                    // Instantiate assigns a copy of the asset, so changes made through the
                    // behaviour touch the copy, not the shared profile asset.
                    _postProcessingBehaviour.profile = Instantiate(_profilePreview);

                    break;

                case AirspaceMode.Live:

                    _postProcessingBehaviour.profile = Instantiate(_profileLive);

                    break;

                case AirspaceMode.Review:

                    // Review after a match uses the postmatch profile when the active manager is a
                    // MatchManager in Postmatch. Any other review uses the review profile.
                    if (ScrambleEngineManager.ActiveGameplayManager != null && ScrambleEngineManager.ActiveGameplayManager is MatchManager
                        && (ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState == MatchState.Postmatch)
                    {
                        _postProcessingBehaviour.profile = Instantiate(_profilePostmatch);
                    }
                    else
                    {                        
                        _postProcessingBehaviour.profile = Instantiate(_profileReview);
                    }
                    
                    break;

                case AirspaceMode.Observe:

                    _postProcessingBehaviour.profile = Instantiate(_profileObserve);

                    break;

                case AirspaceMode.Inactive:

                    _postProcessingBehaviour.profile = Instantiate(_profileInactive);

                    break;

                case AirspaceMode.Edit:

                    _postProcessingBehaviour.profile = Instantiate(_profileEdit);

                    break;

                case AirspaceMode.MultiplayerDeployment:

                    _postProcessingBehaviour.profile = Instantiate(_profileMultiplayerDeployment);

                    break;
            }

            // Runs after every mode change, including modes without a case here, which keep the
            // previous profile.
            _scrubVignette.Refresh(null);
        }
    }
}
