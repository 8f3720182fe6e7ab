// Stand-in for FMOD's Unity integration (namespace FMODUnity): RuntimeManager, StudioEventEmitter,
// StudioListener and the EventRef attribute. Instances hold their state; nothing is heard.
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>
    /// PlayOneShot and AttachInstanceToGameObject have empty bodies, unlike FMOD's, which play a
    /// one-off event and keep an instance positioned on a transform. The emitter creates its
    /// instance on the first Play or SetParameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
    }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System();

        public static FMOD.System CoreSystem => new FMOD.System();

        public static EventInstance CreateInstance(string path)
        {
            return EventInstance.Create(path);
        }

        public static EventDescription GetEventDescription(string path)
        {
            return new EventDescription { path = path };
        }

        public static void PlayOneShot(string path)
        {
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
        }
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public string Event = "";

        public EventInstance EventInstance;

        public void Play()
        {
            Ensure();
            EventInstance.start();
        }

        public void Stop()
        {
            EventInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public bool IsPlaying()
        {
            EventInstance.getPlaybackState(out PLAYBACK_STATE state);
            return state == PLAYBACK_STATE.PLAYING;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            Ensure();
            EventInstance.setParameterByName(name, value, ignoreseekspeed);
        }

        private void Ensure()
        {
            if (EventInstance.getPlaybackState(out _) != FMOD.RESULT.OK)
            {
                EventInstance = RuntimeManager.CreateInstance(Event);
            }
        }
    }

    public class StudioListener : MonoBehaviour
    {
        public int ListenerNumber;
    }
}
