using System;
using System.Collections.Generic;

namespace DbView
{

    /// <summary>
    /// Finds classes implementing a named interface in this program and in every *.dll beside it,
    /// and creates one instance of each.
    /// </summary>
    class PluginLoader
    {
        List<object> m_PluginList = new List<object>();

        // Danger using this version = it preserves objects for use later. This has
        // untested consequences for connections and memory. Use the static versions instead
        public static List<Object> GetPluginObjects(string PluginInterface)
        {

            // Objects created here live only in the returned list; nothing is registered with
            // PluginManager.
            PluginLoader loader = new PluginLoader();
            // Get the assembly the class is defined in
            System.Reflection.Assembly a;
            a = System.Reflection.Assembly.GetExecutingAssembly();
            System.Diagnostics.Debug.Print("GetPluginObjects - First Load classes for [{0}]", a.FullName);

            // get the types and create "x"
            loader.AddFromAssembly(a, PluginInterface);

            // Load the plug-in assembly into the same appdomain as this application
            System.IO.FileInfo[] list = loader.GetOtherAssemblies(a.Location);
            foreach (System.IO.FileInfo f in list)
            {
                System.Diagnostics.Debug.Print("GetPluginObjects - Load Classes for assembly [{0}]",  f.FullName);

                // A file that is no .NET assembly, or whose types cannot be loaded, is skipped.
                try
                {
                    a = System.Reflection.Assembly.LoadFile(f.FullName);

                    System.Diagnostics.Debug.Print(" GetPluginObjects - loaded[{0}]", a.FullName);

                    loader.AddFromAssembly(a, PluginInterface);
                }
                catch (Exception e) when (e is BadImageFormatException || e is System.IO.FileLoadException || e is System.Reflection.ReflectionTypeLoadException)
                {
                    System.Diagnostics.Debug.Print(" GetPluginObjects - skipped: {0}", e.Message);
                }

            }
            return loader.PluginList;
        }

        /// <summary>
        /// Registers instances with PluginManager. Each call adds fresh instances without clearing
        /// earlier ones, so calling it twice lists every driver twice.
        /// </summary>
        public static void LoadPlugins ( string PluginInterface )
        {

            PluginLoader loader = new PluginLoader();

            System.Diagnostics.Debug.Print("First: Load classes for calling assembly");

            // Get the assembly the class is defined in
            System.Reflection.Assembly assem=System.Reflection.Assembly.GetExecutingAssembly();
            System.Diagnostics.Debug.Print("{0}", assem.FullName);
            
            // get the types and create "x"
            loader.LoadFromAssembly (assem, PluginInterface);


            // Load the plug-in assembly into the same appdomain as this application
            System.IO.FileInfo[] list = loader.GetOtherAssemblies(assem.Location);
            foreach (System.IO.FileInfo f in list)
            {
                System.Diagnostics.Debug.Print("Second: Load Classes for assembly {0}",  f.Name);
                // LoadFile throws for a file that is not a .NET assembly, and GetTypes for one
                // whose types cannot be loaded; that file is skipped and the scan goes on.
                try
                {
                    assem = System.Reflection.Assembly.LoadFile(f.FullName);

                    System.Diagnostics.Debug.Print(" Loaded {0}", assem.FullName);

                    loader.LoadFromAssembly(assem, PluginInterface);
                }
                catch (Exception e) when (e is BadImageFormatException || e is System.IO.FileLoadException || e is System.Reflection.ReflectionTypeLoadException)
                {
                    System.Diagnostics.Debug.Print(" Skipped {0}: {1}", f.Name, e.Message);
                }

            }
        }


        /// <summary>
        /// Only the program's own folder is searched; subfolders are ignored.
        /// </summary>
        private System.IO.FileInfo[] GetOtherAssemblies(string mainProgram)
        {
            // assume the standard plug-ins will be where the main program is located
            string exeFolder = System.IO.Path.GetDirectoryName(mainProgram);

            System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(exeFolder);

            // Finds all the assemblies in the application folder
            return directory.GetFiles("*.dll");
        }

        // This version creates the plugin objects and keeps them in this loader's list
        public void AddFromAssembly(System.Reflection.Assembly assem, string PluginInterface)
        {

            System.Diagnostics.Debug.Print(" Loading {0}", assem.FullName);

            // GetTypes throws if any type in the assembly cannot be loaded, for example when a
            // dependency is missing.
            Type[] types = assem.GetTypes();

            foreach (Type objType in types)
            {
		        System.Diagnostics.Debug.Print("Inspecting: {0}", objType.Name);
     
		        object o = null;
		        
		        if (objType.IsClass && objType.GetInterface(PluginInterface) != null)
		        {
			        System.Diagnostics.Debug.Print("Found interface on {0}", objType.Name);
		        	
		            // Needs a public parameterless constructor. An abstract class also passes the
		            // IsClass test and would throw here.
		            o = System.Activator.CreateInstance(objType);
			        m_PluginList.Add ( o );
	                
		        }
            }

        }

        // This version does create driver objects and stores them in the plugin manager
        public void LoadFromAssembly(System.Reflection.Assembly assem, string PluginInterface)
        {

            System.Diagnostics.Debug.Print(" Loading {0}", assem.FullName);

            Type[] types = assem.GetTypes();

            foreach (Type objType in types)
            {
		        object o = null;
		        
		        if (objType.IsClass && objType.GetInterface(PluginInterface) != null)
		        {
			        System.Diagnostics.Debug.Print("Found interface on {0}", objType.Name);
		        	
		            o = System.Activator.CreateInstance(objType);

                    PluginManager.Instance.AddPlugin(PluginInterface, o);
	                
		        }
            }

        }

        public List<object> PluginList {
            get {
                return m_PluginList;
            }
        }

    }
}
