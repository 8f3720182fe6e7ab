/*
 * Data bundles for the interface: menu transition timing, per-aircraft parameters for drawing the
 * silhouette, height stick, ring, badge and status text, and tutorial lesson content.
 * MenuTransitionDefinition and TutorialLessonDefinition are serializable for inspector editing.
 * SilhouetteDrawParameters is not; it holds types from the Shapes and TextMesh Pro libraries and
 * is meant to be filled at runtime.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace CyreNor
{
    [Serializable]
    public struct MenuTransitionDefinition
    {
        [Header("Object references")]
        public List<CanvasGroup> GroupsToFade;
        public List<ScrambleWindowManager> animatedWindows;

        [Header("Time and delays")]
        [Tooltip("UI Elements fade time: The time it takes for UI elements to fade in and out when transitioning, both in and out")]
        public float UIElementsFadeTime;
        [Tooltip("Cloud movement time: The duration of the cloud movement when transitioning out of the current menu")]
        public float CloudMovementTime;
        [Tooltip("Delay to fade out menus: The delay to wait until the menus start fading out when transitioning out of the current menu")]
        public float DelayToFadeOutMenus;
        [Tooltip("Delay to move clouds: The delay to wait until the clouds start moving when transitioning out of the current menu")]
        public float DelayToMoveClouds;
        [Tooltip("Delay to fade in: The delay to wait until THIS menu starts fading in after a transition from another menu has begun")]
        public float DelayToFadeIn;
    }

    /// <summary>
    /// Thirty-nine public fields, all copied whenever the struct is assigned or passed by value.
    /// </summary>
    public struct SilhouetteDrawParameters
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 OverallScale;
        public Vector3 SilhouetteScale;
        public Color SilhouetteColor;
        public float SilhouetteFillRadius;
        public float HeightStickThickness;
        public Vector3 HeightStickStartPos;
        public Vector3 HeightStickEndPos;
        public bool RingIsDashed;
        /// <summary>
        /// The three dash fields only matter for the ring look when RingIsDashed is true; they are
        /// stored either way.
        /// </summary>
        public float RingDashSize;
        public float RingDashSpacing;
        public float RingDashOffset;
        public float RingRadius;
        public float RingThickness;
        public bool PolygonIsFilled;
        public float PolylineThickness;
        public Color BadgeColor;
        public Quaternion badgeBillboardRotation;
        public string aircraftID;
        public Vector3 badgePosition;
        public string PhyStateTextString;
        public Quaternion physStateBillboardRotation;
        public Shapes.TextAlign physStateAlignment;
        public float physStateFontSize;
        public TMP_FontAsset idFont;
        public Vector3 physStateTextOffset;
        /// <summary>
        /// Start and end pairs for the ghost's height and speed, kept next to gameInReview and the
        /// arrow colors and paths that show physical state.
        /// </summary>
        public float ghostStartY;
        public float ghostEndY;
        public float ghostStartSpeed;
        public float ghostEndSpeed;
        public bool gameInReview;
        public Color physAltArrowCol;
        public Color physSpeedArrowCol;
        public Shapes.PolygonPath altPathToUse;
        public Shapes.PolygonPath speedPathToUse;
        public Vector3 _physStateAltArrowOffset;
        public Vector3 _physStateArrowSize;
        public Vector3 _physStateSpeedArrowOffset;
    }

    [Serializable]
    public struct TutorialLessonDefinition
    {
        /// <summary>
        /// Takes one of NextLessonButton, ClearedRings or EndTurnButton from LessonEndType.
        /// </summary>
        public LessonEndType ActionToEndLesson;
        public bool AllowResetToThisLesson;
        /// <summary>
        /// Two separate int lists: which rings are shown and which ones count toward completion.
        /// Both are null until set.
        /// </summary>
        public List<int> ActiveRingIndices;
        public List<int> RequiredRingsToComplete;
        public Transform PlaneResetTransform;
        public string HeaderText;
        /// <summary>
        /// TextArea(15, 20) gives an inspector text box at least 15 lines tall that scrolls past
        /// 20. There are separate texts for controller and mouse-and-keyboard play.
        /// </summary>
        [TextArea(15, 20)]
        public string BodyText_Controller;
        [TextArea(15, 20)]
        public string BodyText_MouseKB;
        public AircraftStateSO LessonResetStates;
        public VideoClip videoClip;
    }
}
