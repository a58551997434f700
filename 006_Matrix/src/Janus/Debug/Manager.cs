/*
 * Keeps a process-wide registry of named debug printers and whether each name is switched on. A
 * lazily created singleton holds the name-to-flag map behind one Sync lock, which every static
 * accessor takes, and it logs its own events through a printer registered under its type name.
 * CreatePrinter and CreateSubSystem build and register names; EnablePrinter, DisablePrinter and
 * ConsoleCommand flip the flags; PrinterEnabled reads them back. EnableDebugOnCreation sets the
 * starting flag for names not yet registered, so the "-all" console form reaches both existing and
 * future names.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Crestron.SimplSharp;   // For Basic SIMPL#Pro classes  
using Janus.Utils;
using System.Linq;
namespace Janus.Debug
{
    internal class Manager
    {
        /// <summary>
        /// The key is the printer name and the value is whether it is enabled. Several Printer
        /// objects created with the same name share one entry.
        /// </summary>
        private Dictionary<string, bool> _allPrinters;
        private Printer _debug;
        private DebugSubsystemMessages _debugSubsystemMessages = DebugSubsystemMessages.ON_FIRST_INSTANCE;
        private bool _enableDebugOnCreation = false;
        private static Manager _instance;
        private bool _useHashCodeByDefault = false;

        private Manager()
        {
            this._allPrinters = new Dictionary<string, bool>();

            string source = this.GetType().FullName;
            this._debug = new Printer(source);

            // Must go in directly or we will force the debug setting to what was created first...which might be false
            this._allPrinters.Add(source, false);
            this.Lock = new Janus.Utils.Sync();
        }

        /// <summary>
        /// NEVER suppresses the "Creating Logger" line, ON_FIRST_INSTANCE logs it only when a name
        /// is first registered, and EVERY_TIME logs it on every CreatePrinter call.
        /// </summary>
        public enum DebugSubsystemMessages
        {
            NEVER,
            ON_FIRST_INSTANCE,
            EVERY_TIME
        }

        public int AllPrintersCount()
        {
            try
            {
                Instance.Lock.Lock();
                return this._allPrinters.Count;
            }
            finally
            {
                Instance.Lock.Unlock();
            }
        }

        /// <summary>
        /// With UseHashCodeByDefault set, the caller's hash code in hex becomes the identifier,
        /// giving per-instance names such as "Janus.Licensing.Licensing[2A]". Otherwise, all
        /// instances of a type share the type's full name.
        /// </summary>
        public static Printer CreatePrinter(object caller)
        {
            if (Manager.UseHashCodeByDefault)
                return CreatePrinter(caller, caller.GetHashCode().ToString("X"));
            return CreatePrinter(caller, null); // Will just use the debug class name
        }

        public static Printer CreatePrinter(object caller, string identifier)
        {
            return Manager.CreatePrinter(caller.GetType().FullName, identifier);
        }

        public static Printer CreatePrinter(string callerName, string identifier)
        {
            // You may have multiple of the same class but they must have a different identifier
            string printerName;
            // Example: callerName "A.B" with identifier "x" gives "A.B[x]", and a null identifier
            // leaves "A.B".
            if (identifier != null)
                printerName = string.Format("{0}[{1}]", callerName, identifier);
            else
                printerName = callerName;

            // Any space in the final name, including one inside the identifier, throws
            // PrinterNameException before anything is registered.
            if (printerName.Split(' ').Length != 1)
            {
                throw new PrinterNameException("The name: " + printerName + " is not valid as it contains space");
            }

            // A fresh Printer is returned on every call, even when the name already exists; only
            // the registry entry is shared.
            Printer printer = new Printer(printerName);
            try
            {
                Instance.Lock.Lock();
                // An existing entry keeps its current flag, so creating a printer again never
                // resets a name that was enabled or disabled from the console.
                if (!Instance._allPrinters.ContainsKey(printerName))
                {
                    if (Manager.DebugSubMessages == DebugSubsystemMessages.ON_FIRST_INSTANCE)
                        Instance._debug.PrintLine("Creating Logger - " + printerName);
                    Instance._allPrinters.Add(printerName, Manager.EnableDebugOnCreation);
                }
            }
            finally
            {
                Instance.Lock.Unlock();
            }
            // This is logged outside the lock, after registration.
            if (Manager.DebugSubMessages == Manager.DebugSubsystemMessages.EVERY_TIME)
                Instance._debug.PrintLine("Creating Logger - " + printerName);
            return printer;
        }

        public static Printer CreateSubSystem(string subsystem)
        {
            return Manager.CreatePrinter(subsystem, null);
        }

        /// <summary>
        /// Removes the whole name entry, which also unregisters any other printers created under
        /// the same name.
        /// </summary>
        public static void DestroyPrinter(Printer printer)
        {
            try
            {
                Instance.Lock.Lock();
                Instance._allPrinters.Remove(printer.Name);
            }
            finally
            {
                Instance.Lock.Unlock();
            }
        }

        /// <summary>
        /// Unknown names are ignored, and neither this nor EnablePrinter registers them.
        /// </summary>
        public static void DisablePrinter(string name)
        {
            try
            {
                Instance.Lock.Lock();
                if (Instance._allPrinters.ContainsKey(name))
                {
                    Instance._debug.PrintLine("Disabling - " + name);
                    Instance._allPrinters[name] = false;
                }
            }
            finally
            {
                Instance.Lock.Unlock();
            }
        }

        public static void EnablePrinter(string name)
        {
            try
            {
                Instance.Lock.Lock();
                if (Instance._allPrinters.ContainsKey(name))
                {
                    Instance._debug.PrintLine("Enabling - " + name);
                    Instance._allPrinters[name] = true;
                }
            }
            finally
            {
                Instance.Lock.Unlock();
            }
        }

        /// <summary>
        /// Accepts two shapes, with command[0] not inspected: [_, "-all", "-on"|"-off"] and [_,
        /// "-name", name, "-on"|"-off"]. Any other length or keyword does nothing.
        /// </summary>
        public static void ConsoleCommand(String[] command)
        {
            try
            {
                Instance.Lock.Lock();
                if (null != command)
                {
                    if (3 == command.Length)
                    {
                        if (command[1] == "-all")
                        {
                            // The names are copied first because EnablePrinter and DisablePrinter
                            // write through the dictionary indexer, which would invalidate an
                            // enumerator over Keys mid-loop.
                            String[] allPrinterNames = Instance._allPrinters.Keys.Select(s => s).ToArray();

                            if (command[2] == "-on")
                            {
                                foreach (String o in allPrinterNames)
                                {
                                    EnablePrinter(o);
                                }
                                // Also changes the default, so names registered later start in the
                                // same state.
                                Manager.EnableDebugOnCreation = true;
                            }
                            else if (command[2] == "-off")
                            {
                                foreach (String o in allPrinterNames)
                                {
                                    DisablePrinter(o);
                                }
                                Manager.EnableDebugOnCreation = false;
                            }
                        }
                    }
                    else if (4 == command.Length)
                    {
                        if (command[1] == "-name")
                        {
                            if (command[3] == "-on")
                            {
                                // An unknown name is ignored, as in the "-off" branch.
                                if (Instance._allPrinters.ContainsKey(command[2]) && !Instance._allPrinters[command[2]])
                                    EnablePrinter(command[2]);
                            }
                            else if (command[3] == "-off")
                            {
                                DisablePrinter(command[2]);
                            }

                        }
                    }
                }
            }
            finally
            {
                Instance.Lock.Unlock();
            }
        }

        /// <summary>
        /// A name that was never registered reports false rather than throwing.
        /// </summary>
        public static bool PrinterEnabled(string name)
        {
            try
            {
                Instance.Lock.Lock();
                if (Instance._allPrinters.ContainsKey(name))
                {
                    return Instance._allPrinters[name];
                }
                return false;
            }
            finally
            {
                Instance.Lock.Unlock();
            }
        }

        public static int PrinterCount()
        {
            return Instance.AllPrintersCount();
        }

        public static DebugSubsystemMessages DebugSubMessages
        {
            get { return Instance._debugSubsystemMessages; }
            set { Instance._debugSubsystemMessages = value; }
        }

        public static bool EnableDebugOnCreation
        {
            get { return Instance._enableDebugOnCreation; }
            set
            {
                Instance._debug.PrintLine("Setting EnableDebugOnCreation to - " + value);
                Instance._enableDebugOnCreation = value;
            }
        }

        /// <summary>
        /// Property of the instance
        /// </summary>
        private static Manager Instance
        {
            // Created on first use of any static member, so the constructor's own printer entry
            // always exists before any other name is added.
            get
            {
                if (_instance == null)
                    _instance = new Manager();

                return Manager._instance;
            }
        }

        /// <summary>
        /// A single flag, separate from the per-name entries; setting it changes no entry in
        /// _allPrinters.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                return Manager.Instance._enabled;
            }
            set
            {
                Manager.Instance._debug.PrintLine("Setting All Debug to - " + value);
                Manager.Instance._enabled = value;
            }
        }

        public static bool UseHashCodeByDefault
        {
            get { return Instance._useHashCodeByDefault; }
            set
            {
                Instance._debug.PrintLine("Setting UseHashCodeByDefault to - " + value);
                Instance._useHashCodeByDefault = value;
            }
        }
        private bool _enabled = true;

        public Janus.Utils.Sync Lock { get; private set; }
    }
}
