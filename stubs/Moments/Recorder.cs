// Stand-in for the Moments GIF recorder: keeps its recording state and calls back as the real one does
// (frames collected after its buffer duration, then save progress and the saved file's path); with no
// rendering it captures no pixels and encodes or writes no file.
using System;
using System.IO;
using UnityEngine;

namespace Moments
{
    public class Recorder : MonoBehaviour
    {
        public float BufferSize = 3f;
        public string SaveFolder;

        public Action OnFramesCollected;
        public Action<int, float> OnFileSaveProgress;
        public Action<int, string> OnFileSaved;

        private bool _recording;
        private float _recordedTime;
        private int _nextId;

        public void Record()
        {
            _recording = true;
            _recordedTime = 0f;
        }

        private void Update()
        {
            if (!_recording)
            {
                return;
            }
            _recordedTime += Time.deltaTime;
            if (_recordedTime >= BufferSize)
            {
                _recording = false;
                OnFramesCollected?.Invoke();
            }
        }

        public void Save(string filename)
        {
            _recording = false;
            int id = _nextId++;
            OnFileSaveProgress?.Invoke(id, 1f);
            OnFileSaved?.Invoke(id, Path.Combine(SaveFolder ?? "", filename + ".gif"));
        }
    }
}
