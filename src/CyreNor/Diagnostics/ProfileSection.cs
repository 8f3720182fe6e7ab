/*
 * Disposable type built from a description. Dispose sets a flag on its first call, and any later
 * call sees the flag and does nothing further.
 */
namespace CyreNor.Diagnostics
{
    using System;

    using UnityEngine;

    public class ProfileSection : IDisposable
    {
        #region private fields
        private bool _isDisposed;
        #endregion

        public ProfileSection(string description)
        {
        }

        public void Dispose()
        {
            if(!_isDisposed)
            {
                _isDisposed = true;
            }
        }
    }
}
