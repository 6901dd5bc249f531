using System;
using System.Collections.Generic;
using DbView;

namespace DbViewDriver
{
    /// <summary>
    /// manages the deliver connection strings that gives the driver
    /// either a list of available connections or a preferred active
    /// connection.
    /// 
    /// Allows a new connection to be added to the list of available connections,
    /// expecting that the user wants a new connection to become the current choice.
    /// </summary>
    public interface IConnectionConfig
    {
        /// <summary>
        /// the list of connections we know how to talk to
        /// </summary>
        List<ConnectionInfo> GetConnections();

        /// <summary>
        /// the connection we're currently configured to use
        /// </summary>
        ConnectionInfo GetCurrentConnection();

        /// <summary>
        /// specify that this connection is the 'official' current connection. Can throw an ApplicationException
        /// when the connection doesn't appear in the list of current connections nor has been supplied here.
        /// </summary>
        void SetCurrentConnection(ConnectionInfo connInfo);

        /// <summary>
        /// commit changes - the changes will be saved for some or future use of
        /// the entire program.
        /// </summary>
        void Save(List<ConnectionInfo> connectionList);
    }
}
