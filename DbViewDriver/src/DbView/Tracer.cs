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
}
