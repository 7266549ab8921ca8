using System;
using UnityEngine;

#pragma warning disable 649

namespace Project.Scripts
{
    /// <summary>
    /// Utility class to hold details about altering the balance of one type of object.
    /// </summary>
    [Serializable]
    public class VRTargetDetail
    {
        #region Public & Serialized Fields
        public GameObject TheTarget;
        public float      RandomizationWeight;
        #endregion
        #region Non-Serialized Fields
        /// <summary>
        /// Internal fields are not serialized by Unity, so this is set at run time rather than in
        /// the inspector.
        /// </summary>
        internal float    ActualWeight;
        #endregion
    }
}
