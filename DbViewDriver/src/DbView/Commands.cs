/*
 * Defines the built-in command set, the Command object that carries one of those values along with
 * a display name, an action kind and optional string parameters, and a single shared store of help
 * text. A Command can be built from an enum value, from a plain command string through Translate
 * or MakeCommand, or from an XML memo written by ToXml, so commands can be stored and rebuilt.
 * Enum-built commands start with the poptable action, which ConfigureKnownCommands may then
 * change, while XML-built commands take the action from the memo. Help text is stored and looked
 * up by Command.Name, and ResetHelp fills in the entries for the built-in names.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DbView {
    public class Commands {
        // names as they will be displayed and matched in the command processor
        public enum Cmnd {
            Nothing,
            // table/view
            Tables,
            TableSource,
            TableFieldSearch,
            TableData,
            Fields,
            ShowSource,
            SearchSource,
            Views,
            ViewSource,
            ViewSourceSearch,
            Procedures,
            ProcedureSource,
            ProcedureSourceSearch,
            Functions,
            FunctionSource,
            FunctionSourceSearch,
            Triggers,
            TriggerSource,
            TriggerSourceSearch,
            Computed,
            ComputedSourceSearch,
            AllSourceSearch,
            Indexes,
            ForeignKeys,
            Dependencies,
            Permissions,
            // sql queries
            Aggregate,
            RowCount,
            MinMax,
            Average,
            LongShort,
            Profile,
            ShowProfileData,
            // local queries  
            History,
            // meta controls
            EditView,
            Templates,
            ShowCommand,
            // ad hoc
            Adhoc,
            Lookup,
            // update
            Droptable,
            Cleartable,
            AddColumn,
            ChangeColumn,
            RemoveColumn,
            Import,
            Export,
            Excel,
            Extension
        }

        /// <summary>
        /// Goes through the enum constructor, so ConfigureKnownCommands sets the action.
        /// </summary>
        public static Command BuildCommand(Commands.Cmnd command) {
            return new Command(command);
        }

        /// <summary>
        /// Every entry is keyed by the enum member name, because the enum constructor sets Name to
        /// it. SetHelp replaces existing text, so calling this again restores these strings.
        /// ForeignKeys, Permissions, AllSourceSearch, LongShort, Lookup, Nothing and Extension get
        /// no entry, so GetHelp returns "" for them.
        /// </summary>
        public static void ResetHelp(CommandHelpRepository helpRepository) {
            helpRepository.SetHelp(new Command(Commands.Cmnd.ShowCommand), "Show the sql used to produce the results grid");

            helpRepository.SetHelp(new Command(Commands.Cmnd.Tables), "List the tables in the database");
            helpRepository.SetHelp(new Command(Commands.Cmnd.TableSource), "Generate a script that will create this table");
            helpRepository.SetHelp(new Command(Commands.Cmnd.TableFieldSearch), "cmd.TableFieldSearch TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.TableData), "Display data rows from the table");

            helpRepository.SetHelp(new Command(Commands.Cmnd.Fields), "Display the fields/columns for the table");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ShowSource), "Show the SQL source of the view object");
            helpRepository.SetHelp(new Command(Commands.Cmnd.SearchSource), "Search views or stored procedures for this object name");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Views), "Views TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ViewSource), "Show the Sql source of the view");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ViewSourceSearch), "ViewSourceSearch TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Procedures), "Procedures TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ProcedureSource), "Show the sql source of the stored procedure");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ProcedureSourceSearch), "ProcedureSourceSearchTODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Functions), "Functions TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.FunctionSource), "Show the Sql source of the function");
            helpRepository.SetHelp(new Command(Commands.Cmnd.FunctionSourceSearch), "FunctionSourceSearch TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Triggers), "Triggers TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.TriggerSource), "Show the Sql source of the trigger");
            helpRepository.SetHelp(new Command(Commands.Cmnd.TriggerSourceSearch), "TriggerSourceSearch TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Computed), "Computed TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ComputedSourceSearch), "ComputedSourceSearch TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Indexes), "Indexes TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Dependencies), "Show objects that depend on this object or that this object depends on");

            helpRepository.SetHelp(new Command(Commands.Cmnd.Aggregate), "Aggregate TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.RowCount), "RowCount TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.MinMax), "TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Average), "TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Profile), "Show the row data using a row for each column");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ShowProfileData), "TODO: add proper help");
            helpRepository.SetHelp(new Command(Commands.Cmnd.History), "TODO: add proper help");

            helpRepository.SetHelp(new Command(Commands.Cmnd.EditView), "Change the parameters of this data display");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Templates), "Templates TODO: add proper help");

            helpRepository.SetHelp(new Command(Commands.Cmnd.Adhoc), "TODO: add proper help");

            helpRepository.SetHelp(new Command(Commands.Cmnd.Droptable), "Delete the table");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Cleartable), "Delete all of the rows in the table");
            helpRepository.SetHelp(new Command(Commands.Cmnd.AddColumn), "Add a new column to the table");
            helpRepository.SetHelp(new Command(Commands.Cmnd.ChangeColumn), "Change the column definition");
            helpRepository.SetHelp(new Command(Commands.Cmnd.RemoveColumn), "Remove the column from the table");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Import), "Import data from a CSV file into the table (nb: table must be empty)");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Export), "Export the contents of the table to a CSV file");
            helpRepository.SetHelp(new Command(Commands.Cmnd.Excel), "Save the contents of the currently showing grid to an Excel file");
        }
    }

    public class Command {
        /// <summary>
        /// These names are written to the XML "action" attribute by ToXml and matched exactly by
        /// InternalTranslateAction.
        /// </summary>
        public enum CommandAction { poptable, text, sysaction, driveraction };
        /// <summary>
        /// Stays null until the first AddParam, so null means "no parameters". The indexer,
        /// GetParamInfo, ToXml and HasSameParamsAs each check for that null.
        /// </summary>
        private Dictionary<string,string> parameters;
        /// <summary>
        /// For example, Cmnd.TableSource gives Name "TableSource", and its action is changed from
        /// poptable to text by ConfigureKnownCommands.
        /// </summary>
        public Command(Commands.Cmnd command) {
            Cmd = command;
            Name = command.ToString();
            Action = CommandAction.poptable;
            ConfigureKnownCommands();
        }
        /// <summary>
        /// Skips ConfigureKnownCommands, so the action passed in is kept as given. Translate uses
        /// this constructor for "Extension:name" strings.
        /// </summary>
        public Command(Commands.Cmnd command, string commandTag, CommandAction act) {
            Cmd = command;
            Name = commandTag;
            Action = act;
        }

        /// <summary>
        /// An empty string gives Nothing, and an unmatched string gives Extension. Because the enum
        /// constructor is used, Name then becomes the enum member name, for example "Extension",
        /// rather than the text passed in.
        /// </summary>
        public static Command MakeCommand(string commandString) {
            Commands.Cmnd cmdName = InternalTranslateCommand(commandString);
            return new Command(cmdName);
        }

        // xml version
        // <command name="QQQQ" custom="Y | N" action="poptable | text | sysaction | driveraction">
        //  <param name="NNNNN" value="VVVVV" />
        // </command>
        public Command(string xml) {
            // With no resolver, external resources referenced by the memo are not fetched while it
            // loads.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Only XmlException is caught here, and it is rethrown as ApplicationException with
            // the whole memo text included. A root with no name attribute is not an error: the
            // name is read as "" and resolves to Nothing.
            try {
                doc.LoadXml(xml);
                string name = AttributeValue(doc.DocumentElement, "name");
                // Only the exact value "Y" marks a custom command; a missing attribute or any
                // other value counts as not custom.
                string isCustom = AttributeValue(doc.DocumentElement, "custom", "N");
                string actionName = AttributeValue(doc.DocumentElement, "action", "");
                // Selects only direct children named param.
                XmlNodeList nodes = doc.DocumentElement.SelectNodes("param");
                if (nodes != null) {
                    foreach (XmlNode node in nodes) {
                        string attName = AttributeValue(node, "name");
                        string attValue = AttributeValue(node, "value");
                        // Params with a missing or empty name are skipped. When a name repeats,
                        // AddParam overwrites the earlier entry, so the last value wins.
                        if (attName.Length > 0) {
                            AddParam(attName, attValue);
                        }
                    }
                }
                // Custom commands, and names that match no built-in command, keep the name from the
                // XML; a built-in command takes its usual name.
                Cmd = isCustom == "Y" ? Commands.Cmnd.Extension : InternalTranslateCommand(name);
                // For example, custom="N" with name="" resolves to Nothing, so Name becomes
                // "Nothing".
                if (Cmd == Commands.Cmnd.Extension) {
                    Name = name;
                }
                else {
                    Name = Cmd.ToString();
                }
                // The action comes only from the memo and ConfigureKnownCommands is not called. A
                // TableSource memo with no action attribute therefore gets poptable, not text.
                Action = InternalTranslateAction(actionName);
            }
            catch (XmlException x) {
                string msg = String.Format("Error parsing command memo {0}\n{1}", xml, x.Message);
                throw new ApplicationException(msg);
            }
        }
        public Commands.Cmnd Cmd {
            get;
            set;
        }
        public string Name {
            get;
            set;
        }
        public CommandAction Action {
            get;
            set;
        }
        /// <summary>
        /// True for any Extension command, whether it was built from XML, from Translate or from
        /// the enum.
        /// </summary>
        public bool IsCustomCommand {
            get {
                return Cmd == Commands.Cmnd.Extension;
            }
        }

        /// <summary>
        /// Creates the dictionary on first use. An existing key is overwritten rather than added a
        /// second time, and keys use the default case-sensitive comparer.
        /// </summary>
        public void AddParam(string param, string value) {
            if (parameters == null) {
                parameters = new Dictionary<string,string>();
            }
            if (parameters.ContainsKey(param)) {
                parameters[param] = value;
            }
            else {
                parameters.Add(param, value);
            }
        }
        /// <summary>
        /// Returns "" both for a missing key and for a command with no parameters, so callers
        /// cannot tell a missing key from an empty value.
        /// </summary>
        public string this[string key] {
            get {
                if (parameters == null || !parameters.ContainsKey(key)) {
                    return "";
                }
                return parameters[key];
            }
        }
        /// <summary>
        /// Each entry is formatted as "key = value" and the list is sorted with the default string
        /// comparer. It is empty when no parameters were ever added.
        /// </summary>
        public List<string> GetParamInfo() {
            List<string> theList = new List<string>();
            if (parameters != null) {
                foreach (string key in parameters.Keys) {
                    theList.Add(String.Format("{0} = {1}", key, parameters[key]));
                }
                theList.Sort();
            }
            return theList;
        }
        /// <summary>
        /// Turns a zero-based column index into a one-based name, for example col 0 gives
        /// "COLUMN1".
        /// </summary>
        public static string TableParameterName(int col) {
            return String.Format("COLUMN{0}", col + 1);
        }
        // the string should be helpful to the user in the title
        public override string ToString() {
            // An Extension named "MyReport" gives "Extension:MyReport". That is the two-part form
            // Translate splits on ':' to rebuild an Extension command.
            if (Cmd == Commands.Cmnd.Extension) {
                return String.Format("{0}:{1}", Cmd, Name); 
            }
            else {
                return Cmd.ToString();
            }
        }
        /// <summary>
        /// Writes the memo format that the XML constructor reads. Built-in commands are written
        /// with the enum name and custom="N", and Extension commands with their own Name and
        /// custom="Y". Params appear in dictionary enumeration order, and only when any exist.
        /// </summary>
        public string ToXml() {
            string isCustom = IsCustomCommand ? "Y" : "N";
            string commandName = IsCustomCommand ? Name : Cmd.ToString();
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("command"));
            AddAttribute(doc.DocumentElement, "name", commandName);
            AddAttribute(doc.DocumentElement, "custom", isCustom);
            AddAttribute(doc.DocumentElement, "action", Action.ToString());
            if (parameters != null) {
                foreach (string param in parameters.Keys) {
                    XmlNode paramNode = doc.CreateElement("param");
                    AddAttribute(paramNode, "name", param);
                    AddAttribute(paramNode, "value", parameters[param]);
                    doc.DocumentElement.AppendChild(paramNode);
                }
            }
            // The string holds only the command element, with no XML declaration.
            return doc.OuterXml;
        }
        /// <summary>
        /// Two Extension commands must have the same Name. In every other case only Cmd is
        /// compared, so Name and Action never decide equality for built-in commands. An Extension
        /// compared with a built-in command always differs, because the Cmd values differ. Params
        /// are checked only when testParametersAsWell is true.
        /// </summary>
        public bool IsSameAs(Command theOther, bool testParametersAsWell) {
            if (Cmd == Commands.Cmnd.Extension && theOther.Cmd == Commands.Cmnd.Extension) {
                if (Name != theOther.Name) {
                    return false; // custom commands are treated as different if the names are different
                }
                return !testParametersAsWell || HasSameParamsAs(theOther);
            }

            if (Cmd != theOther.Cmd) {
                return false;
            }
            return !testParametersAsWell || HasSameParamsAs(theOther);
        }
        /// <summary>
        /// Two commands without any parameters count as equal, and one with parameters against one
        /// without counts as different. Otherwise the counts must match, and then each of this
        /// command's values is compared with the other's indexer result for the same key.
        /// </summary>
        private bool HasSameParamsAs(Command theOther) {
            // test all params for equality if both have param dictionaries
            if (parameters == null && theOther.parameters == null) {
                return true;
            }
            if (parameters == null || theOther.parameters == null) {
                return false;
            }
            if (parameters.Count != theOther.parameters.Count) {
                return false;
            }
            // count is the same, check values
            bool matches = true;
            foreach (string key in parameters.Keys) {
                string myParamValue = parameters[key];
                if (theOther[key] != myParamValue) {
                    matches = false;
                    break;
                }
            }
            return matches;
        }

        private static bool TestForEquality(object obj1, object obj2) {
            if (obj1 == null) {
                return false;
            }
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Sorts commands into three groups: source display (text), application-handled (sysaction)
        /// and schema changes (driveraction). No command appears in more than one group, so the
        /// order of the checks does not matter. Any command not listed keeps poptable.
        /// </summary>
        private void ConfigureKnownCommands() {
            if (Cmd == Commands.Cmnd.TableSource || Cmd == Commands.Cmnd.ViewSource || Cmd == Commands.Cmnd.ProcedureSource
            || Cmd == Commands.Cmnd.TriggerSource || Cmd == Commands.Cmnd.FunctionSource || Cmd == Commands.Cmnd.ShowSource) {
                Action = CommandAction.text;
            }
            if (Cmd == Commands.Cmnd.ShowCommand || Cmd == Commands.Cmnd.EditView || Cmd == Commands.Cmnd.SearchSource
                || Cmd == Commands.Cmnd.Import || Cmd == Commands.Cmnd.Export || Cmd == Commands.Cmnd.Excel) {
                Action = CommandAction.sysaction;
            }
            if (Cmd == Commands.Cmnd.Droptable || Cmd == Commands.Cmnd.Cleartable || Cmd == Commands.Cmnd.AddColumn
                || Cmd == Commands.Cmnd.ChangeColumn || Cmd == Commands.Cmnd.RemoveColumn) {
                Action =  CommandAction.driveraction;
            }
        }
        /// <summary>
        /// An empty string gives Nothing, and an exact, case-sensitive match gives that member. Any
        /// other string gives Extension, so "tables" becomes Extension, not Tables.
        /// </summary>
        private static Commands.Cmnd InternalTranslateCommand(string commandString) {
            Commands.Cmnd command = Commands.Cmnd.Nothing;
            if (commandString.Length > 0) {
                bool notFound = true;
                foreach (Commands.Cmnd cmd in Enum.GetValues(typeof(Commands.Cmnd))) {
                    if (cmd.ToString() == commandString) {
                        command = cmd;
                        notFound = false;
                        break;
                    }
                }
                if (notFound) {
                    return Commands.Cmnd.Extension;
                }
            }
            return command;
        }
        /// <summary>
        /// An empty or unmatched string falls back to poptable.
        /// </summary>
        private CommandAction InternalTranslateAction(string actionString) {
            if (actionString.Length == 0) {
                return CommandAction.poptable;
            }
            CommandAction action = CommandAction.poptable;
            foreach (CommandAction cmd in Enum.GetValues(typeof(CommandAction))) {
                if (cmd.ToString() == actionString) {
                    action = cmd;
                    break;
                }
            }
            return action;
        }
        /// <summary>
        /// Tries, in order, an exact enum name, then an XML memo, then an "Extension:name" pair,
        /// and otherwise returns Nothing. Any string containing both '&lt;' and '&gt;' is treated
        /// as a memo, and a badly formed one throws ApplicationException.
        /// </summary>
        public static Command Translate(string commandString) {
            // try the base commands first
            foreach (Commands.Cmnd cmd in Enum.GetValues(typeof(Commands.Cmnd))) {
                if (cmd.ToString() == commandString) {
                    return new Command(cmd);
                }
            }
            // is this an xml command memo or an extension style command without the param info?
            if (commandString.IndexOf("<") != -1 && commandString.IndexOf(">") != -1) {
                return new Command(commandString);
            }
            else {
                // Exactly two parts are needed: "Extension:MyReport" gives an Extension named
                // "MyReport", while "a:b:c" or text with no ':' falls through to Nothing. The
                // first part is not checked.
                string[] parts = commandString.Split(new char[] { ':' } );
                if (parts.GetLength(0) == 2) {
                    return new Command(Commands.Cmnd.Extension, parts[1], CommandAction.poptable);
                }
            }
            return new Command(Commands.Cmnd.Nothing);
        }

        /// <summary>
        /// Adds the attribute if it is missing or overwrites its value, creating it through the
        /// node's own owner document.
        /// </summary>
        public void AddAttribute(XmlNode node, string attName, string attVal) {
            XmlAttribute att = node.Attributes[attName];
            if (att == null) {
                att = node.OwnerDocument.CreateAttribute(attName);
                node.Attributes.Append(att);
            }
            att.Value = attVal;
        }
        /// <summary>
        /// The default is returned only when the attribute is absent; an attribute that is present
        /// but empty returns "".
        /// </summary>
        public string AttributeValue(XmlNode node, string attName, string defaultVal) {
            XmlAttribute att = node.Attributes[attName];
            if (att == null) {
                return defaultVal;
            }
            return att.Value;
        }
        public string AttributeValue(XmlNode node, string attName) {
            return AttributeValue(node, attName, "");
        }
        /// <summary>
        /// Evaluates elementName as an XPath relative to node and returns the inner text of the
        /// first match, or "" when nothing matches.
        /// </summary>
        public string ElementText(XmlNode node, string elementName) {
            XmlNode matchingNode = node.SelectSingleNode(elementName);
            if (matchingNode == null) {
                return "";
            }
            return matchingNode.InnerText;
        }

    }
    // a second order repository for the user documentation for active commands.
    // Consumers call SetHelp and GetHelp instead of directly accessing the
    // internal mappings
    public class CommandHelpRepository {
        private Dictionary<Command, string> commandHelpStore;
        /// <summary>
        /// Keyed by Command.Name, so all Command objects with the same Name share one help entry,
        /// whatever their Cmd.
        /// </summary>
        private Dictionary<string, string> extensionCommandHelpStore;
        // static members for singleton
        private static CommandHelpRepository theRepository;
        /// <summary>
        /// Created on first access; every later call returns that same instance.
        /// </summary>
        public static CommandHelpRepository Instance {
            get {
                if (theRepository == null) {
                    theRepository = new CommandHelpRepository();
                }
                return theRepository;
            }
        }
        private CommandHelpRepository() {
            commandHelpStore = new Dictionary<Command, string>();
            extensionCommandHelpStore = new Dictionary<string, string>();
        }
        /// <summary>
        /// Adds the text, or replaces it if the name is already present.
        /// </summary>
        public void SetHelp(Command command, String help) {
            if (!extensionCommandHelpStore.ContainsKey(command.Name)) {
                extensionCommandHelpStore.Add(command.Name, help);
            }
            else {
                extensionCommandHelpStore[command.Name] = help;
            }
        }
        /// <summary>
        /// Returns "" when no help was set for the command's Name.
        /// </summary>
        public String GetHelp(Command command) {
            if (!extensionCommandHelpStore.ContainsKey(command.Name)) {
                return "";
            }
            return extensionCommandHelpStore[command.Name];
        }
    }
}
