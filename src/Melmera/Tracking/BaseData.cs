/*
 * Serializable base for tracked records, holding one integer data type id that Unity serializes
 * from a private field and that a property reads and writes.
 */
using System;
using UnityEngine;

namespace Melmera.Tracking
{
    [Serializable]
    public class BaseData
    {
        #region BaseData Fields
        [SerializeField]
        [Tooltip("unique data type id")]
        private int dataType;
        #endregion

        #region BaseData Getters Setters
        public int DataType
        {
            set { dataType = value; }
            get { return dataType; }
        }
        #endregion
    }
}
