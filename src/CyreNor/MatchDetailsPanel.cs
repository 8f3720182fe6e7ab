/*
 * Shows a panel with the scenario name, in-game date, time, location and altitude, and in the
 * game-over view a score breakdown with a star rating. Listeners registered in Awake decide when
 * the panel shows or hides. They track whether the pre-match view was dismissed and whether a turn
 * submission is open. Every visibility change goes through UpdateRenderers, which refreshes all
 * header texts and score rows. Scores come from the active MatchManager's summary and are pushed
 * into MatchDetailsScoreEntry rows. An animated show stages each row with DOTween sequences, and
 * any later non-animated refresh kills them and snaps the texts to their finished state.
 */
using DG.Tweening;
using Enviro;
using CyreNor.Events;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CyreNor
{
    /// <summary>
    /// Relies on the inherited _state_Hiding flag, which UpdateRenderers checks before anything
    /// else.
    /// </summary>
    public class MatchDetailsPanel : UIBaseObject
    {
        #region vars

        //References
        [SerializeField]
        private GameObject _masterContainer;

        [SerializeField]
        private TextMeshProUGUI _ref_ScenarioNameLabel;

        [SerializeField]
        private TextMeshProUGUI _dateText;

        [SerializeField]
        private TextMeshProUGUI _timeText;

        [SerializeField]
        private TextMeshProUGUI _altitudeText;

        [SerializeField]
        private TextMeshProUGUI _locationText;
        [Space]
        [SerializeField]
        private GameObject _scoreContainer;

        [SerializeField]
        private GameObject _ref_evaluationContainer;
        //score content references.
        [SerializeField]
        private TextMeshProUGUI playerLivePilotsText;
        [SerializeField]
        private TextMeshProUGUI playerDeadPilotsText;
        [SerializeField]
        private TextMeshProUGUI playerLiveAircraftText;
        [SerializeField]
        private TextMeshProUGUI playerDeadAircraftText;
        [SerializeField]
        private TextMeshProUGUI enemyFightersKilledText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersDivertedText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersKilledText;
        [SerializeField]
        private TextMeshProUGUI finalScoreText;
        [SerializeField]
        private TextMeshProUGUI playerLivePilotsQuantityText;
        [SerializeField]
        private TextMeshProUGUI playerDeadPilotsQuantityText;
        [SerializeField]
        private TextMeshProUGUI playerLiveAircraftQuantityText;
        [SerializeField]
        private TextMeshProUGUI playerDeadAircraftQuantityText;
        [SerializeField]
        private TextMeshProUGUI enemyFightersKilledQuantityText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersDivertedQuantityText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersKilledQuantityText;

        [SerializeField]
        private Color _positivePointsTextColor;
        [SerializeField]
        private Color _negativePointsTextColor;
        [SerializeField]
        private TextMeshProUGUI playerLivePilotsPointsPerUnitText;
        [SerializeField]
        private TextMeshProUGUI playerDeadPilotsPointsPerUnitText;
        [SerializeField]
        private TextMeshProUGUI playerLiveAircraftPointsPerUnitText;
        [SerializeField]
        private TextMeshProUGUI playerDeadAircraftPointsPerUnitText;
        [SerializeField]
        private TextMeshProUGUI enemyFightersKilledPointsPerUnitText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersDivertedPointsPerUnitText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersKilledPointsPerUnitText;
        [SerializeField]
        private TextMeshProUGUI playerLivePilotsTotalValueText;
        [SerializeField]
        private TextMeshProUGUI playerDeadPilotsTotalValueText;
        [SerializeField]
        private TextMeshProUGUI playerLiveAircraftTotalValueText;
        [SerializeField]
        private TextMeshProUGUI playerDeadAircraftTotalValueText;
        [SerializeField]
        private TextMeshProUGUI enemyFightersKilledTotalValueText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersDivertedTotalValueText;
        [SerializeField]
        private TextMeshProUGUI enemyBombersKilledTotalValueText;
        
        [SerializeField]
        private TextMeshProUGUI finalScoreValueText;

        [SerializeField]
        private TextMeshProUGUI performanceEvaluationText;

        //star sprites
        [SerializeField]
        private Sprite _prefab_starSprite;

        [SerializeField]
        private Sprite _prefab_emptyStarSprite;

        #region variables

        /// <summary>
        /// Set once the pre-match view has been dismissed by the button checked in Update.
        /// Initialise clears it, and while it is set PlanningPhaseStarted hides the panel instead
        /// of re-initialising it.
        /// </summary>
        private bool _preMatchDisplayed;

        /// <summary>
        /// Whether the master container should be active; only the Show variants set it true, and
        /// UpdateRenderers applies it.
        /// </summary>
        private bool _isEnabled;
        /// <summary>
        /// True between TurnSubmissionEntered and TurnSubmissionCancelled; while set, entering or
        /// leaving the tactical view does not change visibility.
        /// </summary>
        private bool _isOnTurnSubmission;
        /// <summary>
        /// When true, UpdateRenderers ignores the inherited hiding state and turns on the score and
        /// evaluation containers.
        /// </summary>
        private bool _state_showingForGameOver;

        //Animation time sequences
        [Header("Text animation parameters")]
        [SerializeField]
        private float delayBetweenAnimations = 0.5f;

        [SerializeField]
        private float textFadeInTime = 0.15f;

        [SerializeField]
        private float textScaleInTime = 0.15f;

        /// <summary>
        /// Scale each text jumps to before shrinking back to 1 during its entry animation.
        /// </summary>
        [SerializeField]
        private int startingScale = 5;

        [SerializeField]
        private float delayForNextText = 0.15f;

        [SerializeField]
        private float textShakeDuration = 0.25f;

        [SerializeField]
        private float textShakeStrength = 40f;

        [SerializeField]
        private int textShakeVibrato = 80;


        /// <summary>
        /// AnimateTexts splits this into nine equal slots: seven score rows, then the final score
        /// pair, then the evaluation text; with 3 seconds each slot is about 0.33 s.
        /// </summary>
        [Header("Closed Beta total animation time")]
        [SerializeField]
        private float _totalTime = 3f;


        /// <summary>
        /// Holds every sequence AnimateText starts, three per text, so a non-animated refresh can
        /// kill them all.
        /// </summary>
        private List<Sequence> tweenSequences = new List<Sequence>();

        /// <summary>
        /// Operator texts between each row's columns, two per row; GetTextsToAnimate reads indices
        /// 0 to 13, so the list needs at least 14 entries.
        /// </summary>
        [SerializeField]
        private List<TextMeshProUGUI> _symbolsTexts = new List<TextMeshProUGUI>();
        /// <summary>
        /// Filled in order from the start: the first starCount images get the full star sprite and
        /// the rest get the empty one.
        /// </summary>
        [SerializeField]
        private List<Image> _ref_starImageList = new List<Image>();

        /// <summary>
        /// PopulateScore fills these rows through SetValues; the two bomber rows are hidden when
        /// the match has no enemy bombers.
        /// </summary>
        [Header("Score Texts")]
        [SerializeField]
        private MatchDetailsScoreEntry _livePilotsEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _deadPilotsEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _liveAircraftEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _deadAircraftEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _damagedAircraftEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _fightersKilledEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _fightersDamagedEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _bombersDivertedEntry;
        [SerializeField]
        private MatchDetailsScoreEntry _bombersKilledEntry;

        #endregion

        #endregion
        /// <summary>
        /// Removes the handler from the static event so that event no longer holds a reference to
        /// this destroyed panel.
        /// </summary>
        public void OnDestroy()
        {
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded -= ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }
        #region functions

        /// <summary>
        /// The handlers registered here drive all automatic visibility changes; the game-over
        /// methods are called from outside.
        /// </summary>
        private void Awake()
        {
            EventAggregator.Listen(this, EventDef.PlanningPhaseStarted, () =>
            {
                // After the pre-match view was dismissed, a new planning phase hides the panel;
                // otherwise it re-initialises and shows it.
                if (_preMatchDisplayed)
                {
                    Hide();
                }
                else
                {
                    Initialise();
                }
            });

            EventAggregator.Listen(this, EventDef.GameReadyToStart, Initialise);
            EventAggregator.Listen(this, EventDef.TacticalViewEntered, ShowOnTacViewEntered);

            
            EventAggregator.Listen(this, EventDef.TacticalViewExited, CheckHideAfterExitTacView);
            EventAggregator.Listen(this, EventDef.TurnSubmissionEntered, ShowOnTurnSubmission);
            EventAggregator.Listen(this, EventDef.TurnSubmissionCancelled, CheckHideAfterCancelTurnSubmission);
            ScrambleEngineManager.OnActiveGameplayManagerUnloaded +=ScrambleEngineManager_OnActiveGameplayManagerUnloaded;
        }
        /// <summary>
        /// Hide runs while the game-over flag is still set, so its render update takes the
        /// non-hiding branch; the flag is cleared afterwards for the next match.
        /// </summary>
        private void ScrambleEngineManager_OnActiveGameplayManagerUnloaded()
        {
            Hide();
            _state_showingForGameOver = false;
        }

        public void CheckHideAfterCancelTurnSubmission()
        {
            // Stays visible if the camera is still in the tactical view, since that view keeps the
            // panel shown on its own.
            if (ScrambleEngineManager.ScrambleCam_Game.ControlMode != ControlMode.Tactical)
            {
                Hide();
            }
            _isOnTurnSubmission = false;
        }

        private void CheckHideAfterExitTacView()
        {
            // While a turn submission is open the panel stays up even after leaving the tactical
            // view.
            if (_isOnTurnSubmission == false)
            {
                Hide();
            }
        }

        public void ShowOnTurnSubmission()
        {
            _isOnTurnSubmission = true;
            Show();
        }

        private void ShowOnTacViewEntered()
        {
            if (_isOnTurnSubmission == false)
            {
                Show();
            }
        }

        public void Hide()
        {
            _isEnabled = false;
            UpdateRenderers();
        }

        /// <summary>
        /// Populates once here and again inside UpdateRenderers; the non-animated pass also stops
        /// any running score animation.
        /// </summary>
        public void Show()
        {
            _isEnabled = true;

            PopulateScore(false);
            UpdateRenderers();
        }

        /// <summary>
        /// UpdateRenderers must run first: it repopulates without animation, which kills tweens, so
        /// starting the animation before it would cancel it at once.
        /// </summary>
        public void ShowWithAnimation()
        {
            _isEnabled = true;
            UpdateRenderers();
            PopulateScore(true);
        }

        /// <summary>
        /// Sets the game-over flag before rendering so UpdateRenderers shows the score and
        /// evaluation containers even if the inherited hiding state is set.
        /// </summary>
        public void ShowForGameOver()
        {
            _state_showingForGameOver = true;
            _isEnabled = true;

            PopulateScore(false);
            UpdateRenderers();
        }

        /// <summary>
        /// Clears the flag first so that Hide's render update can fall into the hiding branch.
        /// </summary>
        public void HideForGameOver()
        {
            _state_showingForGameOver = false;
            Hide();
            UpdateRenderers();
        }

        /// <summary>
        /// Resets the pre-match flag so that the next press of the button checked in Update hides
        /// the panel again.
        /// </summary>
        private void Initialise()
        {
            _preMatchDisplayed = false;
            PopulateTexts();
            Show();
        }

        private void PopulateTexts()
        {
            // Without a current scenario the label keeps its previous text.
            if (ScrambleEngineManager.CurrentScenario != null)
            {
                string scenario = ScrambleEngineManager.CurrentScenario.ScenarioName;

                _ref_ScenarioNameLabel.text = scenario;
            }

            //get the date string
            string dateText = GetDate();
            _dateText.text = dateText;

            string timeText = GetTime();
            _timeText.text = timeText;

            // The metric branch formats a fixed value with the "#" pattern, so 14.484059 prints as
            // "14 km SE Hawkinge".
            _locationText.text = Options.OptionsModel.UseMetric ? (14.484059f).ToString("#") + " km SE Hawkinge" : "9 miles SE Hawkinge";
            //get altitude string (convert from metres to feet)
            const float metresToFeetMultiplier = 3.28f;
            // Multiplies the centroid height in metres by 3.28 and rounds to a whole number of
            // feet.
            int altitude = Mathf.RoundToInt(Airspace.GetAirspaceExtents().Centroid.y * metresToFeetMultiplier);
            //round it to the nearest 10
            altitude /= 10;
            altitude *= 10;
            // Metric output converts the truncated feet back to metres: 1230 ft gives 374.904,
            // shown as "375 m".
            _altitudeText.text = Options.OptionsModel.UseMetric ? (0.3048f * altitude).ToString("#") + " m" : altitude.ToString() + " ft";

            // Keeps the score rows in step with the header texts on every refresh.
            PopulateScore(false);
        }

        /// <summary>
        /// Quick function to get the number of stars to start at from a match summary.
        /// </summary>
        /// <returns>Number of stars to show, up to 5.</returns>
        public static int StartCountFromSummary(MatchManager.MatchScoreSummary summary)
        {
            // Ratio of achieved to maximum points; for example, 60 of 100 gives 0.6 and three
            // stars. Below 0 gives 0 stars, 0 to 0.25 gives 1, up to 0.5 gives 2, up to 0.75 gives
            // 3, below 1 gives 4, and 1 or more gives 5. With maxPoints of 0, a positive score
            // yields infinity and five stars, while a zero score yields NaN, which matches no band
            // and stays at 0.
            float starLerp = (float)summary.achievedPoints / summary.maxPoints;

            int starCount = 0;

            if (starLerp < 0f)
            {
                starCount = 0;
            }
            else if (starLerp >= 0f && starLerp <= 0.25f)
            {
                starCount = 1;
            }
            else if (starLerp <= 0.5f && starLerp > 0.25f)
            {
                starCount = 2;
            }
            else if (starLerp <= 0.75f && starLerp > 0.5f)
            {
                starCount = 3;
            }
            else if (starLerp < 1f && starLerp > 0.75f)
            {
                starCount = 4;
            }
            else if (starLerp >= 1f)
            {
                starCount = 5;
            }

            return starCount;
        }

        private void PopulateScore(bool animate)
        {
            // Returns without touching any score text unless the active gameplay manager is a
            // MatchManager.
            if (ScrambleEngineManager.ActiveGameplayManager == null)
                return;

            //make sure it is the right kind of match manager.
            if ((ScrambleEngineManager.ActiveGameplayManager is MatchManager) == false)
                return;

            MatchManager m = ScrambleEngineManager.ActiveGameplayManager as MatchManager;

            // A single summary feeds both the rows and the star rating, so the two agree.
            MatchManager.MatchScoreSummary summary = m.SummarizeStats();

            //should we display the enemy bomber section?
            if (summary.enemyBomberNumber == 0)
            {
                // Bomber rows are hidden rather than zeroed; because they are only set when
                // bombers exist, their last values stay until bombers appear again.
                _bombersDivertedEntry.gameObject.SetActive(false);
                _bombersKilledEntry.gameObject.SetActive(false);
            }
            else
            {
                _bombersDivertedEntry.gameObject.SetActive(true);
                _bombersKilledEntry.gameObject.SetActive(true);
            }

            //populate our score entry boxes
            _livePilotsEntry.SetValues(summary.playerPilotsSurvived, 20);
            // The per-unit values passed here are what the rows display and multiply; for example,
            // 3 pilot deaths show -40 each and -120 in total.
            _deadPilotsEntry.SetValues(summary.playerPilotDeaths, -40);
            _liveAircraftEntry.SetValues(summary.playerAircraftSurvived, 10);
            _deadAircraftEntry.SetValues(summary.playerAircraftDeaths, -20);
            _damagedAircraftEntry.SetValues(summary.playerDamagedButSurvivedCount, -1);
            _fightersKilledEntry.SetValues(summary.enemyAircraftDeaths, 20);
            _fightersDamagedEntry.SetValues(summary.enemyDamagedButSurvivedCount, 1);
            if (summary.enemyBomberNumber > 0)
            {
                _bombersDivertedEntry.SetValues(summary.enemyBombersDisrupted, 10);
                _bombersKilledEntry.SetValues(summary.enemyBombersKilled, 30);
            }

            // Before post-match the label reads as a preview; in post-match it is left unchanged
            // here, and AnimateTexts sets the final wording.
            if ((ScrambleEngineManager.ActiveGameplayManager as MatchManager).MatchState != MatchState.Postmatch)
            {
                finalScoreText.text = "SCORE PREVIEW:";
            }
            finalScoreValueText.text = summary.achievedPoints.ToString() ?? "";

            // The star count picks both the evaluation wording and how many star images are
            // filled.
            int starCount = StartCountFromSummary(summary);


            //Set the text.
            switch (starCount)
            {
                case 0:
                    performanceEvaluationText.text = "Result: CRIPPLING DEFEAT";
                    break;
                case 1:
                    performanceEvaluationText.text = "Result: TROUBLING";
                    break;
                case 2:
                    performanceEvaluationText.text = "Result: SUFFERABLE";
                    break;
                case 3:
                    performanceEvaluationText.text = "Result: PROMISING";
                    break;
                case 4:
                    performanceEvaluationText.text = "Result: VICTORY";
                    break;
                case 5:
                    performanceEvaluationText.text = "Result: FLAWLESS";
                    break;
                default:
                    break;
            }

            //now set the stars we need to be set
            for (int i = 0; i < _ref_starImageList.Count; i++)
            {
                // For example, a starCount of 3 with five images fills indices 0 to 2 and leaves 3
                // and 4 empty.
                bool fillStar = starCount > i;

                Image star = _ref_starImageList[i];

                if (fillStar)
                {
                    star.sprite = _prefab_starSprite;
                }
                else
                {
                    star.sprite = _prefab_emptyStarSprite;
                }
            }

            performanceEvaluationText.gameObject.SetActive(true);

            //do an animation
            if (animate)
            {
                // The animation restarts every text from transparent and enlarged; AnimateTexts
                // sets the timing.
                AnimateTexts();
            }
            else
            {
                //if text isnt being animated, fix the values to how they should be.

                //kill any tweens
                for (int i = 0; i < tweenSequences.Count; i++)
                {
                    // Killing the stored sequences stops delayed tweens that have not started yet
                    // from later fading or scaling a text after it is reset below.
                    tweenSequences[i].Kill();
                }

                tweenSequences.Clear();

                //get the list
                List<TextMeshProUGUI> texts = GetTextsToAnimate();

                for (int i = 0; i < texts.Count; i++)
                {
                    TextMeshProUGUI textToAnimate = texts[i];

                    textToAnimate.DOKill();
                    // Restores full size and opacity, the state an animation would end in, so an
                    // interrupted animation snaps to its finished look.
                    textToAnimate.rectTransform.localScale = Vector3.one;
                    Color newCol = textToAnimate.color;
                    newCol.a = 1f;
                    textToAnimate.color = newCol;
                }
            }
        }

        private void AnimateTexts()
        {
            //texts in order
            List<TextMeshProUGUI> texts = GetTextsToAnimate();

            // Set before any text fades in, since the score label is itself one of the animated
            // texts.
            finalScoreText.text = "FINAL SCORE:";

            int index = 0;
            // Nine slots: seven rows of six texts, then the last three texts spread over two more
            // slots.
            float dur1 = _totalTime / 9;
            float timeStamp = 0f;

            // Row i starts at i × dur1; with _totalTime of 3 the rows start at 0, 0.33 and so on
            // up to 2.0 s, each plus delayBetweenAnimations. This depends on GetTextsToAnimate
            // returning rows of exactly six texts in order.
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    int newIndex = index + j;
                    AnimateText(texts[newIndex], timeStamp);
                }
                index += 6;
                timeStamp += dur1;
            }

            // The final three entries are the score label, the score value and the evaluation
            // text. The first two start together after the last row and the evaluation one slot
            // later, at 2.33 s and 2.67 s with the defaults.
            int lastindex = texts.Count;

            AnimateText(texts[lastindex - 3], timeStamp);
            AnimateText(texts[lastindex - 2], timeStamp);
            AnimateText(texts[lastindex - 1], timeStamp + dur1);
        }

        private void AnimateText(TextMeshProUGUI textsToAnimate, float delay)
        {
            //kill any tweens already on this text
            textsToAnimate.DOKill();

            //set the alpha back to 0
            Color textColor = textsToAnimate.color;
            // Alpha and scale are set at once, so the text stays invisible and enlarged for the
            // whole delay before its tweens start.
            textColor.a = 0f;
            textsToAnimate.color = textColor;

            //fade the text back in
            textColor.a = 1f;

            //tween its alpha back in
            Sequence textAlphaTween = DOTween.Sequence().SetDelay(delayBetweenAnimations + delay).Append(textsToAnimate.DOColor(textColor, textFadeInTime)).Play();

            //set the text to the start tween scale
            textsToAnimate.rectTransform.localScale = Vector3.one * startingScale;

            //scale down to its original size
            Sequence textScaleTween = DOTween.Sequence().SetDelay(delayBetweenAnimations + delay).Append(textsToAnimate.rectTransform.DOScale(1f, textScaleInTime)).Play();

            //shake
            Sequence textShakeTween = DOTween.Sequence().SetDelay(delayBetweenAnimations + delay).Append(textsToAnimate.rectTransform.DOShakePosition(textShakeDuration, strength: textShakeStrength, vibrato: textShakeVibrato)).Play();

            // All three sequences share one delay, so the fade, shrink and shake begin together.
            tweenSequences.Add(textAlphaTween);
            tweenSequences.Add(textScaleTween);
            tweenSequences.Add(textShakeTween);
        }

        /// <summary>
        /// Builds a fresh list on each call in a fixed order: for each of seven rows the label,
        /// points per unit, a symbol, quantity, another symbol and total, then three closing texts,
        /// 45 in all. AnimateTexts indexes by this layout, and the bomber rows are included even
        /// when hidden.
        /// </summary>
        private List<TextMeshProUGUI> GetTextsToAnimate()
        {
            //the order the texts need to animate in
            return new List<TextMeshProUGUI>
            {
                //player live pilots
                playerLivePilotsText, playerLivePilotsPointsPerUnitText, _symbolsTexts[0], playerLivePilotsQuantityText, _symbolsTexts[1], playerLivePilotsTotalValueText,
                //player dead pilot set
                playerDeadPilotsText, playerDeadPilotsPointsPerUnitText, _symbolsTexts[2], playerDeadPilotsQuantityText, _symbolsTexts[3], playerDeadPilotsTotalValueText,
                //player live aircraft set.
                playerLiveAircraftText, playerLiveAircraftPointsPerUnitText, _symbolsTexts[4], playerLiveAircraftQuantityText, _symbolsTexts[5], playerLiveAircraftTotalValueText,
                //player dead aircraft set.
                playerDeadAircraftText, playerDeadAircraftPointsPerUnitText, _symbolsTexts[6], playerDeadAircraftQuantityText, _symbolsTexts[7], playerDeadAircraftTotalValueText,
                //enemy fighters
                enemyFightersKilledText, enemyFightersKilledPointsPerUnitText, _symbolsTexts[8], enemyFightersKilledQuantityText, _symbolsTexts[9], enemyFightersKilledTotalValueText,
                //enemy bombers diverted set.
                enemyBombersDivertedText, enemyBombersDivertedPointsPerUnitText, _symbolsTexts[10], enemyBombersDivertedQuantityText, _symbolsTexts[11], enemyBombersDivertedTotalValueText,
                //enemy bombers killed set.
                enemyBombersKilledText, enemyBombersKilledPointsPerUnitText, _symbolsTexts[12], enemyBombersKilledQuantityText, _symbolsTexts[13], enemyBombersKilledTotalValueText,
                //final score and performance text.
                finalScoreText, finalScoreValueText, performanceEvaluationText
            };
        }

        private string GetDate()
        {
            //get the current day of the month.
            int days = EnviroManager.instance.Time.days;

            string dayEnd = "";

            //set the ending for the day string, calc based on the month day
            string dateEndString = "th";
            // Days 4 to 20 all take "th", which covers 11th, 12th and 13th; other days use their
            // last digit, so 1 becomes 1st, 22 becomes 22nd, 23 becomes 23rd and 30 becomes 30th.
            if (days > 3 && days < 21)
            {
                dateEndString = "th";
            }
            else
            {
                int d = days % 10;
                switch (d)
                {
                    case 1: dateEndString = "st"; break;
                    case 2: dateEndString = "nd"; break;
                    case 3: dateEndString = "rd"; break;
                    default: dateEndString = "th"; break;
                }
            }

            dayEnd = (days).ToString() + dateEndString;



            // Month numbers outside 1 to 12 keep the default "January".
            string month = "January";
            int months = EnviroManager.instance.Time.months;
            switch (months)
            {
                case 1: month = "January"; break;
                case 2: month = "February"; break;
                case 3: month = "March"; break;
                case 4: month = "April"; break;
                case 5: month = "May"; break;
                case 6: month = "June"; break;
                case 7: month = "July"; break;
                case 8: month = "August"; break;
                case 9: month = "September"; break;
                case 10: month = "October"; break;
                case 11: month = "November"; break;
                case 12: month = "December"; break;
                default: break;
            }

            string year = EnviroManager.instance.Time.years.ToString();

            // For example, day 2 and month 8 give "2nd August " followed by the year number.
            return dayEnd + " " + month + " " + year;
        }

        private string GetTime()
        {
            // The string from GetTimeString is shown unchanged.
            string timeTxt = EnviroManager.instance.Time.GetTimeString();

            return timeTxt;
        }

        private void Update()
        {
            // Only the first press after Initialise matters; once the pre-match view is dismissed,
            // the flag blocks further hides from this button.
            if (_preMatchDisplayed == false && BrInput.Player.GetButtonDown(123))
            {
                _preMatchDisplayed = true;
                Hide();
            }
        }

        /// <summary>
        /// Every Hide, Show and game-over change comes through here, and each call repopulates all
        /// texts and scores without animation.
        /// </summary>
        public override void UpdateRenderers()
        {
            // The inherited hiding state wins unless the game-over view is active, which stays
            // visible through it.
            if (_state_Hiding && _state_showingForGameOver == false)
            {
                _masterContainer.SetActive(false);
                return;
            }

            _masterContainer.SetActive(_isEnabled);
            // Score and evaluation sections appear only in the game-over view; at other times the
            // panel shows only the scenario header.
            _scoreContainer.SetActive(_state_showingForGameOver);
            _ref_evaluationContainer.SetActive(_state_showingForGameOver);
            PopulateTexts();
        }

        #endregion
    }
}
