/*
 * Maps between an int bit mask and lists of enum member names, where bit i stands for the name at
 * position i in Enum.GetNames order rather than the member's numeric value; the constructor fills
 * both the name array and the name-to-position lookup.
 */
using System.Collections.Generic;
using System;

namespace Mitosis
{
    public class EnumFlagListHelper<T> where T : struct
    {
        Dictionary<string, int> _toInt = new Dictionary<string, int>();
        string[] _names;

        public EnumFlagListHelper()
        {
            _names = Enum.GetNames(typeof(T));

            for (int i = 0; i < _names.Length; i++)
            {
                _toInt[_names[i]] = i;
            }
        }

        public string[] Names => _names;

        public List<string> ToStringList(int flags)
        {
            var names = new List<string>();
            for (int i = 0; i < _names.Length; i++)
            {
                // For names A, B, C, flags 5 yields A and C.
                if ((1 << i & flags) != 0)
                {
                    names.Add(_names[i]);
                }
            }
            return names;
        }

        public int FromStringList(List<string> list)
        {
            int flags = 0;
            for (int i = 0; i < list.Count; i++)
            {
                int v;
                // Unknown names are skipped.
                if (_toInt.TryGetValue(list[i], out v))
                {
                    flags |= 1 << v;
                }
            }
            return flags;
        }
    }
}
