using System;
using UnityEngine;

namespace Galnovo
{
    /// <summary>
    /// One value per member of TEnum, indexed by the member's int value.
    /// </summary>
    [Serializable]
    public class EnumArray<TEnum, TValue> where TEnum : Enum
    {
        [SerializeField]
        private TValue[] m_values = new TValue[Enum.GetNames(typeof(TEnum)).Length];

        public TValue this[int index]
        {
            get { return m_values[index]; }
            set { m_values[index] = value; }
        }
    }
}
