/*
 * Holds two process-wide lists of log strings, one per class, each reached through a static
 * Instance whose Log returns the live list for callers to change.
 */
using System;
using System.Collections.Generic;

namespace DbView
{
    public class Tracer
    {
        public Tracer() { }
        public static Tracer TheInstance = new Tracer();
        public static Tracer Instance { get { return TheInstance; } }

        List<String> entries = new List<String>();
        public List<String> Log { get { return entries; } }

    }

    /// <summary>
    /// This class has its own instance and list, so entries added here do not appear in
    /// Tracer.Instance.Log.
    /// </summary>
    public class tracer
    {
        // This makes tracer a SingleTon
        public static tracer g_instance = new tracer();
        public static tracer Instance
        {
            get
            {
                return g_instance;
            }
        }

        private List<string> entries = new List<string>();

        public List<string> Log
        {
            get
            {
                return entries;
            }
        }
    }
}
