using System;
using System.Collections.Generic;


namespace DbView
{
    // singleton class for using plugins in the client thread
    public class PluginManager
    {

        /// <summary>
        /// Maps each interface name to every instance registered under it; duplicates are kept.
        /// </summary>
        private Dictionary<string, List<object>> m_Heap = new Dictionary<string, List<object>>();

        public PluginManager()
        {

        }

        /// <summary>
        /// Created eagerly by the static field. There is no locking, so all use is expected on one
        /// thread.
        /// </summary>
        public static PluginManager Instance     // Singleton on Thread App Domain
        {
            get
            {
                return _Instance;
            }
        }

        public void AddPlugin(string InterfaceTypeName, object plugObject)
        {

            List<Object> slot;
            if (!m_Heap.ContainsKey(InterfaceTypeName))
            {
                // create if not exist
                slot = new List<object>();

                // add the item
                m_Heap.Add(InterfaceTypeName, slot);

            }
            else
            {
                // Just find the existing plugin
                slot = m_Heap[InterfaceTypeName];

            }
            // Add to the list of existing
            slot.Add(plugObject);


        }

        public List<Object>GetPlugins(string InterfaceTypeName)
        {
            if (m_Heap.ContainsKey(InterfaceTypeName))
            {
                // Returns the stored list itself, so changes made by a caller alter the registry.
                // An unknown name gets a new empty list.
                return m_Heap[InterfaceTypeName];
            }
            return new List<object>();
        }

        private static PluginManager _Instance = new PluginManager();

    }


}
