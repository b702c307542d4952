/*
 * Discovers extension types by reflection: LoadSatelliteAssemblies scans this library's own
 * assembly and then every DLL in the application directory, sorting subclasses of TestStep,
 * CustomDeviceDescription and CustomAppControl into static storage, creating an instance of each
 * AppEventSink subclass, and recording the assembly and namespace of any exported type marked with
 * ATEApplicationAttribute. The static properties hand these results to the rest of the program.
 * ConfigureAppRemoteInterface reads the recorded assembly, so it does nothing until
 * LoadSatelliteAssemblies has found one.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Runtime.Remoting;

namespace TestStepLib
{
	/// <summary>
	/// Provides a way inject an external dll containing 
    /// custom steps and a custom device description.
	/// </summary>
	public class CustomTypes 
	{
        /// <summary>
        /// We look for types that derive from TestStep, CustomDeviceDescription,
        /// CustomAppControl and AppEventSink.
        /// </summary>
		static private ArrayList sExtraStepTypes=new ArrayList();
        /// <summary>
        /// Holds the last CustomDeviceDescription subclass seen while scanning;
        /// LoadSatelliteAssemblies does not clear it, so a later scan that finds none keeps the
        /// earlier type.
        /// </summary>
        static private System.Type sCustomDeviceDescriptionType;
        static private ArrayList sCustomControls = new ArrayList();
        /// <summary>
        /// Set, together with sAppNamespace, to the assembly holding an ATEApplicationAttribute
        /// type; null until such an assembly is found.
        /// </summary>
        static private Assembly msCustomStepsAssembly = null;
        static string sAppNamespace;

        static public System.Type[] TypeArray
        {
            get
            {
                // Builds a new array on each call, so callers cannot change the stored list.
                Type[] t = (System.Type[])sExtraStepTypes.ToArray(typeof(System.Type));
                return t;
            }
        }

        public static string AppNamespace
        {
            get { return sAppNamespace; }
        }

        public static System.Reflection.Assembly CustomStepsAssembly
        {
            get { return msCustomStepsAssembly; }
        }

        public static System.Type[] CustomControls
        {
            get 
            {
                Type[] t = (System.Type[])sCustomControls.ToArray(typeof(System.Type));
                return t;
            }
        }

        static ArrayList mAppEventSinks = new ArrayList();
        static public TestStepLib.Objects.AppEventSink[] AppEventSinks
        {
            get 
            {
                // Callers get null rather than an empty array when no sinks were found.
                if (mAppEventSinks.Count == 0)
                    return null;

                TestStepLib.Objects.AppEventSink[] t =
                    (TestStepLib.Objects.AppEventSink[])mAppEventSinks.ToArray(typeof(TestStepLib.Objects.AppEventSink));
                return t;
            }
        }

        /// <summary>
        /// Returns type of the custom device description class.
        /// </summary>
        static public System.Type CustomDeviceDescriptionType
        {
            get { return sCustomDeviceDescriptionType;}
        }

        private static void mLoadAssembly(Assembly A)
        {
            // Each type lands in at most one category because of the else-if chain, and
            // IsSubclassOf is false for the base classes themselves, so they are never collected.
            Type[] Types = A.GetTypes();
            foreach(Type t in Types)
            {
                if(t.IsSubclassOf(typeof(Steps.TestStep)))
                    sExtraStepTypes.Add(t);
                else if(t.IsSubclassOf(typeof(CustomDeviceDescription)))
                        sCustomDeviceDescriptionType=t;
                else if (t.IsSubclassOf(typeof(CustomAppControl)))
                    sCustomControls.Add(t);
                else if (t.IsSubclassOf(typeof(TestStepLib.Objects.AppEventSink)))
                {
                    // Needs a public parameterless constructor; every rescan creates fresh sink
                    // instances.
                    object s = System.Activator.CreateInstance(t);
                    mAppEventSinks.Add(s);
                }
              }
        }
        static public void LoadSatelliteAssemblies()
        {
            // Only the lists are emptied; the device description type, namespace and custom
            // assembly keep values from an earlier call until overwritten.
            sExtraStepTypes.Clear();
            mAppEventSinks.Clear();
            sCustomControls.Clear();

            string AppDir = Settings.GetInstance().AppDir;

            // Go ahead and go through this library's assembly too.
            Assembly A = Assembly.GetAssembly(typeof(Steps.TestStep));
            // Scanning the library first puts built-in steps ahead of application-directory steps
            // in TypeArray.
            if (A != null)
                mLoadAssembly(A);
            else
                AppDebug.Trace("TestStepLib.dll not loaded properly!");

            if(System.IO.Directory.Exists(AppDir))
            {
                string[] AssemblyNames = Directory.GetFiles(AppDir,"*.dll");
                foreach(string s in AssemblyNames)
                {
                   try
                   {
                       // Only BadImageFormatException is caught; any other load failure leaves
                       // this method.
                       A = Assembly.LoadFrom(s);
                   }
                   catch (BadImageFormatException)
                   {
                       continue;   // a native DLL, not an assembly
                   }
                   if (A != null)
                   {
                       mLoadAssembly(A);

                       // Lets look for an attribute noting the application's namespace.
                       Type[] types = A.GetExportedTypes();
                       foreach (Type t in types)
                       {
                           
                           // The attribute must be on the type itself (inherit false); if several
                           // exported types or DLLs carry it, the last one scanned wins.
                           if ((t.GetCustomAttributes(typeof(ATEApplicationAttribute), false)).Length > 0) // See if attribute.
                           {
                               sAppNamespace = t.Namespace;
                               msCustomStepsAssembly = A;
                           }
                       }
                   }
                }
            }
            else
            {
                AppDebug.Trace("No custom assembly directory found at " + AppDir);
            }
        }

        /// <summary>
        /// Called after remoting established as right spot to do that under AppFW
        /// </summary>
        public static void ConfigureAppRemoteInterface()
        {        
            string AppDir = Settings.GetInstance().AppDir;
            string exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Contains is a substring test, so this passes whenever the executable's directory
            // path appears within AppDir, such as AppDir being that directory or a subfolder of
            // it.
            if (AppDir.Contains(exepath) && msCustomStepsAssembly != null)
            {
                // For an assembly at Custom.dll this looks for Custom.dll.config beside it.
                string ConfigFile = msCustomStepsAssembly.Location + ".config";
                if (File.Exists(ConfigFile))
                {
                    RemotingConfiguration.Configure(ConfigFile,false);
                }
            }
        }
	}
}
