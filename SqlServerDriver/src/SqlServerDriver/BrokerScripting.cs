using System;
using DbView;

namespace SqlServerDriver
{
    internal class BrokerScripting
    {
        /// <summary>
        /// Scripts the requested operation
        /// </summary>
        /// <param name="connectionString">The connection we are connected to</param>
        /// <returns>The script that will perform the action</returns>
        static public string MakeBrokerScript(Command command, string connectionString)
        {
            // Every recognised command fetches the broker object list from the server first, so
            // each script costs a round trip even when the collection is not used.
            // ScriptEndConversation, ScriptToggleStatus and ScriptToggleActivation build their
            // text from the command alone.
            switch (command.Name)
            {
                case "SB_DROPMSG":
                    return ScriptDropMessage(command, InitialiseBrokerObjects(connectionString));
                case "SB_DROPCONTRACT":
                    return ScriptDropContract(command, InitialiseBrokerObjects(connectionString));
                case "SB_DROPSERVICE":
                    return ScriptDropService(command, InitialiseBrokerObjects(connectionString));
                case "SB_DROPQUEUE":
                    return ScriptDropQueue(command, InitialiseBrokerObjects(connectionString));
                case "SB_ENDCONV":
                    return ScriptEndConversation(command, InitialiseBrokerObjects(connectionString));
                case "SB_TOGACT":
                    return ScriptToggleActivation(command, InitialiseBrokerObjects(connectionString));
                case "SB_TOGSTAT":
                    return ScriptToggleStatus(command, InitialiseBrokerObjects(connectionString));
            }
            // Unknown command names fall through to a harmless SQL comment naming the selected
            // object rather than throwing, so the caller always gets a runnable script.
            return string.Format("/*  Script for {0} not ready */", command[Command.TableParameterName(0)]);
        }

        /// <summary>
        /// Initialises the broker objects class
        /// </summary>
        /// <param name="connectionString">connection string</param>
        /// <returns>initialised instance of the brokerobjects class</returns>
        static private BrokerObjectCollection InitialiseBrokerObjects(string connectionString)
        {
            // A new collection is built and populated per call; nothing is cached between scripts,
            // so the result reflects the server at the time of the request.
            BrokerObjectCollection brokerObjectCollection = new BrokerObjectCollection();
            brokerObjectCollection.Populate(connectionString);
            return brokerObjectCollection;
        }
        /// <summary>
        /// Produces the drop message script
        /// </summary>
        /// <param name="activeObjectCommand"></param>
        /// <param name="brokerObjectCollection"></param>
        /// <returns></returns>
        static private string ScriptDropMessage(Command activeObjectCommand, BrokerObjectCollection brokerObjectCollection)
        {
            string message = activeObjectCommand[Command.TableParameterName(0)];
            return brokerObjectCollection.ScriptDropMessage(message);
        }

        /// <summary>
        /// Produces the drop queue script
        /// </summary>
        /// <param name="activeObjectCommand"></param>
        /// <param name="brokerObjectCollection"></param>
        /// <returns></returns>
        static private string ScriptDropQueue(Command activeObjectCommand, BrokerObjectCollection brokerObjectCollection)
        {
            // The QUEUE parameter takes priority; when it is empty the first table parameter (the
            // selected grid object) supplies the name. The indexer is assumed to return an empty
            // string, not null, for a missing parameter, since Length is read directly.
            string q = activeObjectCommand["QUEUE"];
            if (q.Length == 0)
                q = activeObjectCommand[Command.TableParameterName(0)];
            return brokerObjectCollection.ScriptDropQueue(q);
        }

        /// <summary>
        /// Produces the drop contract script
        /// </summary>
        /// <param name="activeObjectCommand"></param>
        /// <param name="brokerObjectCollection"></param>
        /// <returns></returns>
        static private string ScriptDropContract(Command activeObjectCommand, BrokerObjectCollection brokerObjectCollection)
        {
            // Unlike queue and service, there is no fallback to the table parameter, so an empty
            // CONTRACT value is passed straight through.
            string q = activeObjectCommand["CONTRACT"];
            return brokerObjectCollection.ScriptDropContract(q);
        }

        /// <summary>
        /// Produces the drop service script
        /// </summary>
        /// <param name="activeObjectCommand"></param>
        /// <param name="brokerObjectCollection"></param>
        /// <returns></returns>
        static private string ScriptDropService(Command activeObjectCommand, BrokerObjectCollection brokerObjectCollection)
        {
            // Same fallback rule as for queues: SERVICE first, then the selected object name.
            string q = activeObjectCommand["SERVICE"];
            if (q.Length == 0)
                q = activeObjectCommand[Command.TableParameterName(0)];
            return brokerObjectCollection.ScriptDropService(q);
        }

        /// <summary>
        /// Produces the end conversation script
        /// </summary>
        /// <param name="activeObjectCommand"></param>
        /// <param name="brokerObjectCollection"></param>
        /// <returns></returns>
        static private string ScriptEndConversation(Command activeObjectCommand, BrokerObjectCollection brokerObjectCollection)
        {
            // end conversation '27889BC6-2C4C-DF11-A2E2-00215AF22D14' with cleanup
            string c = activeObjectCommand["CONV_HDL"];
            // The handle is quoted as a string literal. "with cleanup" removes the conversation
            // locally without notifying the remote side.
            return string.Format("end conversation '{0}' with cleanup", c);
        }

        /// <summary>
        /// Produces the SB_TOGSTAT script
        /// </summary>
        /// <param name="activeObjectCommand"></param>
        /// <param name="brokerObjectCollection"></param>
        /// <returns></returns>
        static private string ScriptToggleStatus(Command activeObjectCommand, BrokerObjectCollection brokerObjectCollection)
        {
            // ALTER QUEUE queueName WITH STATUS = OFF|ON
            string q = activeObjectCommand["QUEUE"];
            if (q.Length == 0)
                q = activeObjectCommand[Command.TableParameterName(0)];
            string status = activeObjectCommand["STAT"];
            // STAT holds the current state, so the script sets the opposite. Any value other than
            // ON (case-insensitive), including empty, produces STATUS = ON.
            status = status.ToUpper() == "ON" ? "OFF" : "ON";
            // The queue name is inserted unquoted, so names needing brackets must already carry
            // them.
            return string.Format("Alter QUEUE {0} WITH STATUS = {1}", q, status);
        }

        /// <summary>
        /// Produces the SB_TOGACT script
        /// </summary>
        /// <param name="activeObjectCommand"></param>
        /// <param name="brokerObjectCollection"></param>
        /// <returns></returns>
        static private string ScriptToggleActivation(Command activeObjectCommand, BrokerObjectCollection brokerObjectCollection)
        {
            // ALTER QUEUE queueName WITH activation (STATUS = ON)
            string q = activeObjectCommand["QUEUE"];
            if (q.Length == 0)
                q = activeObjectCommand[Command.TableParameterName(0)];

            // Activation can only be toggled when an activation procedure exists. Without PROCNAME
            // a comment is returned instead of an ALTER that the server would reject.
            string proc = activeObjectCommand["PROCNAME"];
            if (proc.Length == 0)
            {
                return "-- Cannot change activation on a queue without an activation stored procedure";
            }
            else
            {
                string activated = activeObjectCommand["ACT"];
                // ACT is compared with YES, not ON. YES turns activation OFF, and anything else
                // turns it ON.
                activated = activated.ToUpper() == "YES" ? "OFF" : "ON";
                return string.Format("Alter QUEUE {0} WITH activation (STATUS = {1})", q, activated);
            }

        }
    }
}
