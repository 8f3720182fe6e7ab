/*
 * Holds the data for one lesson asset. It stores a header, separate body text for controller and
 * for mouse-and-keyboard input, the end condition, reset permission, ring index lists, starting
 * physics states and a video clip.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Video;
using System;

namespace CyreNor
{
    [CreateAssetMenu(fileName = "AircraftStateStorage", menuName = "Scramble/Lesson")]

    [Serializable]
    public class LessonScriptableObject : ScriptableObject
    {
        public string HeaderText;
        [TextArea(15,20)]
        public string BodyText_Controller;
        [TextArea(15, 20)]
        public string BodyText_MouseKB;
        public LessonEndType ActionToEndLesson;
    	public bool AllowResetToThisLesson;
    	public List<int> ActiveRingIndices;
    	public List<int> RequiredRingsToComplete;
    	public AircraftPhysicsStates PlaneStatesAtLessonStart;
        public VideoClip videoClip;
    }
}
