/*
 * Plays one recorded one-shot FMOD event attached to its own GameObject, and can restart it when
 * simulation playback returns to the sound's frame or time range.
 */
using UnityEngine;
using FMODUnity;

namespace CyreNor
{
	public class FmodOneShotController : MonoBehaviour
	{
		public int _soundID { get; protected set; }
		public OneshotSoundDefinition _definition { get; protected set; }

		protected FMOD.Studio.EventInstance fmodEventInstance;

		public void InitializeToDefinition(int ID, OneshotSoundDefinition definition)
		{
			_soundID = ID;
			_definition = definition;
			gameObject.name = string.Format("Sound {0}: {1}", ID, definition.Schema.SoundType);
			// Any event left from a previous use is released and its handle cleared before a new
			// instance is created, so a recycled controller drives only the new sound.
			fmodEventInstance.release();
			fmodEventInstance.clearHandle();
			fmodEventInstance = RuntimeManager.CreateInstance(_definition.Schema.SoundPath);
			RuntimeManager.AttachInstanceToGameObject(fmodEventInstance, this.transform);

			PlayInstance(0);
		}

		protected void PlayInstance(int timelinePosition)
		{
			// Let's go ahead and pop in the explosion intensity and size parameters before hitting play - just in case
			fmodEventInstance.setTimelinePosition(timelinePosition);
			if(_definition.Schema.SoundType == OneShotSoundType.Explosion){
				fmodEventInstance.setParameterByName("ExplosionIntensity", _definition.ExplosionIntensity, true);
				fmodEventInstance.setParameterByName("ExplosionSize", _definition.ExplosionSize, true);
			}
			fmodEventInstance.start();

	
			if(_definition.Schema.SoundType == OneShotSoundType.Explosion){
				float intensity;
				fmodEventInstance.getParameterByName("ExplosionIntensity", out intensity);
				float size;
				fmodEventInstance.getParameterByName("ExplosionSize", out size);
			}

		}

		public void PlayAtTime(float simTime)
		{
			if (simTime < _definition.EndTimeInSim && simTime >= _definition.StartTimeInSim)
			{
				// Offset into the event: for a sound started at 10.0 s and asked for 10.25 s, it
				// seeks to 250 ms. Times outside the range are ignored.
				int timelineTimeMS = Mathf.CeilToInt((simTime - _definition.StartTimeInSim) * 1000f);
				PlayInstance(timelineTimeMS);
			}
		}

		// loop around calling this for active sounds to play sounds when the logger resets a loop
		public void TryPlayThisFrame(int frameIndex, int lastFrameIndex)
		{
			FMOD.Studio.PLAYBACK_STATE playbackState;
			fmodEventInstance.getPlaybackState(out playbackState);

			bool isDead = (playbackState != FMOD.Studio.PLAYBACK_STATE.PLAYING);
			bool startedOutsideRange = lastFrameIndex < _definition.StartFrameInSim;
			bool currentlyInSimRange = frameIndex >= _definition.StartFrameInSim && frameIndex <= _definition.EndFrameInSim;
			// Restarts from 0 ms only if the event is not already playing and either the frame is
			// the start frame or playback jumped from before the start into the range. With start
			// 100 and end 160, last 90 and now 105 plays, but last 102 and now 105 does not.
			bool shouldPlayThisFrame = (frameIndex == _definition.StartFrameInSim || (currentlyInSimRange && startedOutsideRange));

			if (isDead && shouldPlayThisFrame)
			{
				int timelineTimeMS = 0;
				PlayInstance(timelineTimeMS);
			}
		}
	}
}
