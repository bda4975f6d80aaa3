/*
 * Holds a managed copy of a native name-to-value map together with its nested child maps. fill
 * walks the native map recursively. Afterwards, get, getKeys and getChild read only the managed
 * copy.
 */
using System;
using System.Collections.Generic;

namespace zalsatix.indicore
{
    public partial class ValueMap
    {
        private Dictionary<string, HostArg> mMap;
        private List<ValueMap> mChildren;

        /// <summary>
        /// A missing name yields a fresh nil HostArg that is not stored, so lookups never throw and
        /// never add keys.
        /// </summary>
        public HostArg get(string name)
        {
            HostArg val = null;
            if (!mMap.TryGetValue(name, out val))
            {
                val = new HostArg();
                val.setNil();
            }

            return val;
        }

        public IEnumerable<string> getKeys()
        {
            return mMap.Keys;
        }

        public int ChildrenCount { get { return mChildren == null ? 0 : mChildren.Count; } }

        public ValueMap getChild(int index)
        {
            int count = mChildren == null ? 0 : mChildren.Count;
            if (index >= 0 && index < count)
                return mChildren[index];

            throw new ArgumentOutOfRangeException("index");
        }

        internal ValueMap()
        {
            mMap = new Dictionary<string, HostArg>();
            // Stays null until fill finds at least one child, which is why ChildrenCount and
            // getChild treat null as zero children.
            mChildren = null;
        }

        /// <summary>
        /// Copies each name and value of the native map, and each child map into a new ValueMap.
        /// </summary>
        internal unsafe void fill(LowLevel.IIndicoreValueMap* map)
        {
            for (int i = 0; i < map->size; i++)
            {
                HostArg value = new HostArg();
                value.fromNative(map->values + i);
                // Names are decoded as ANSI, and a repeated name overwrites the earlier value.
                mMap[System.Runtime.InteropServices.Marshal.PtrToStringAnsi((IntPtr)map->names[i])] = value;
            }

            if (map->childrenCount > 0)
                mChildren = new List<ValueMap>();
            for (int i = 0; i < map->childrenCount; i++)
            {
                ValueMap child = new ValueMap();
                child.fill(map->children[i]);
                mChildren.Add(child);
            }
        }
    }
}
