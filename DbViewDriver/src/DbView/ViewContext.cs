namespace DbView
{
    /// <summary>
    /// Context-free but command specific load, save, show delete context manager
    /// </summary>
    public class ViewContext
    {
        //------------------------ VIEWDEF STUFF

        ViewDefinition definition;  //!< the schema on the object this command must work

        //---------------------------- COMMAND COMPONENTS

        Command thisCommand = new Command(Commands.Cmnd.Nothing);
        /// <summary>
        /// Both commands start as Nothing rather than null, so callers can read them before any
        /// command is set.
        /// </summary>
        Command previousCommand = new Command(Commands.Cmnd.Nothing);
        string filter = "";
        string objectName = "";

        /// <summary>
        /// the command we are processing if not null
        /// </summary>
        public Command Command {  get { return thisCommand; } set { thisCommand = value; } }

        /// <summary>
        /// the previous command (before a reconnect)
        /// </summary>
        public Command PreviousCommand { get { return previousCommand; } set { previousCommand = value; } }

        /// <summary>
        /// the view specific schema we need to use, if null,
        /// we are just getting exports for some other context such as save dialog
        /// </summary>
        public ViewDefinition ViewDef { get { return definition; } set { definition = value; } }

        /// <summary>
        /// the filter to apply to the current view request if defined
        /// </summary>
        public string FilterString { get { return filter; } set { filter = value; } }

        /// <summary>
        /// the name of the object the command is referring to
        /// </summary>
        public string ObjectName { get { return objectName; } set { objectName = value; } }

        /// <summary>
        /// create a context with a command available
        /// to know of what we need to work with
        /// </summary>
        public ViewContext(Command command)
        {
            thisCommand = command;

            // The object name is taken from the TABLE parameter, then the first table parameter,
            // then the whole command text; each step runs only when the previous one gave an empty
            // string.
            string objectName = command["TABLE"];
            if (objectName.Length == 0)
                objectName = command[Command.TableParameterName(0)];
            if (objectName.Length == 0)
                objectName = command.ToString();

            this.objectName = objectName;
        }
    }
}
