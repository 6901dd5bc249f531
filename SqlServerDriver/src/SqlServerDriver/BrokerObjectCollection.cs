/*
 * Loads the Service Broker metadata of one database (message types, queues, services, contracts
 * and the links among them) into an in-memory object graph, then turns that graph into T-SQL drop
 * scripts. Populate must run first. It fills the four top-level lists from the catalog views, then
 * resolves id pairs from the usage views through the Find methods and links both ends through the
 * nested classes' Add methods. The Script methods look objects up by name, so a name missing from
 * the graph yields an empty or partial script rather than an error.
 */
using System;
using System.Data;

using System.Collections;
using System.Collections.Generic;

using DbView;

namespace SqlServerDriver
{
	/// <summary>
	/// The properties hand out the live lists rather than copies, so anything a caller adds to them
	/// becomes part of the collection.
	/// </summary>
	public class BrokerObjectCollection
	{
		/// <summary>
		/// Each list holds instances of the matching nested class, fills only through Populate, and
		/// is never pruned here.
		/// </summary>
		ArrayList messages;
		ArrayList queues;
		ArrayList contracts;
		ArrayList services;

		public BrokerObjectCollection()
		{
			this.messages = new ArrayList();
			this.queues = new ArrayList();
			this.contracts = new ArrayList();
			this.services = new ArrayList();
		}

		public ArrayList Contracts
		{
			get
			{
				return this.contracts;
			}
		}
		
		public ArrayList MessageTypes
		{
			get
			{
				return this.messages;
			}
		}
		
		public ArrayList Services
		{
			get
			{
				return this.services;
			}
		}
		
		public ArrayList Queues
		{
			get
			{
				return this.queues;
			}
		}
		
		/// <summary>
		/// AddContract and AddQueue record a link on both sides. Links should go through them,
		/// because Contract.AddService and Queue.AddService record only the far side.
		/// </summary>
		public class Service
		{
			int id;
			string name;
			
			ArrayList queues;			// Associated Queues
			ArrayList contracts;		// Associated Contracts
			
			public Service(int id, string name)
			{
				this.id = id;
				this.name = name;

				this.queues = new ArrayList();
				this.contracts = new ArrayList();
			}

			public int Id
			{
				get {
					return this.id;
				}
			}
			
			public string Name
			{
				get {
					return this.name;
				}
			}
			
			public ArrayList Queues
			{
				get {
					return this.queues;
				}
			}
			
			public ArrayList Contracts
			{
				get {
					return this.contracts;
				}
			}
			
			public void AddContract(Contract c)
			{
				this.contracts.Add(c);
				c.AddService(this);
			}
			
			public void AddQueue(Queue q)
			{
				this.queues.Add(q);
				q.AddService(this);
			}
		}
		
		/// <summary>
		/// A new queue starts unactivated, with no procedure and zero readers, until Populate
		/// copies in the catalog values.
		/// </summary>
		public class Queue
		{
			int id;
			string name;
			string proc;				// Activated procedure name
			int maxReaders;
			bool isActivated;			// Can only activate if a procedure has been specified
			
			ArrayList services;			// Associated Services
						
			public Queue(int id, string name)
			{
				this.id = id;
				this.name = name;
				
				this.services = new ArrayList();

				this.proc = "";
				this.maxReaders = 0;
				this.isActivated = false;
			}
			
			public int Id
			{
				get {
					return this.id;
				}
			}
			
			public string Name
			{
				get {
					return this.name;
				}
			}
		
			public bool IsActivated
			{
				get {
					return this.isActivated;
				}
				set {
					this.isActivated = value;
				}
			}
			
			public int MaxReaders
			{
				get {
					return this.maxReaders;
				}
				set {
					this.maxReaders = value;
				}
			}
			
			public string ActivationProc
			{
				get {
					return this.proc;
				}
				set {
					this.proc = value;
				}
			}
			
			public ArrayList Services
			{
				get {
					return this.services;
				}
			}
			
			public void AddService(Service s)
			{
				this.services.Add(s);
			}
		}

		public class Contract
		{
			int id;
			string name;

			ArrayList messages;			// Associated Messages
			ArrayList services;			// Associated Services
			
			Hashtable usage = new Hashtable();	// Lookup ContractId/MessageId and retrieve usageType
			
			public Contract(int id, string name)
			{
				this.id = id;
				this.name = name;
				
				this.messages = new ArrayList();
				this.services = new ArrayList();
			}
			
			public int Id
			{
				get {
					return this.id;
				}
			}
			
			public string Name
			{
				get {
					return this.name;
				}
			}
			
			public ArrayList Messages
			{
				get {
					return this.messages;
				}
			}
			
			public ArrayList Services
			{
				get {
					return this.services;
				}
			}
			
			/// <summary>
			/// Records the link on both sides, so the message also lists this contract;
			/// ScriptDropMessage depends on that to find the contracts it must redefine.
			/// </summary>
			public void AddMessage(MessageType m)
			{
				this.Messages.Add(m);
				m.AddContract(this);
			}
			
			/// <summary>
			/// Searches only this contract's messages; the first name match wins, and null means
			/// none.
			/// </summary>
			public MessageType FindMessage(string name)
			{
				foreach (MessageType m in this.messages)
				{
					if (m.Name.CompareTo(name) == 0)
					{
						return m;
					}
				}
				return null;
			}
			
			public void AddService(Service s)
			{
				this.services.Add(s);
			}
			
			/// <summary>
			/// Joins the two ids with a slash, so contract 65536 with message 3 gives "65536/3".
			/// The slash keeps pairs such as 1/23 and 12/3 apart.
			/// </summary>
			private string MakeKey(Contract c, MessageType m)
			{
				return String.Format("{0}/{1}", c.Id, m.Id);
			}
			
			/// <summary>
			/// Hashtable.Add throws ArgumentException if the same contract/message pair is recorded
			/// twice.
			/// </summary>
			public void AddUsage(MessageType m, string usageType)
			{
				string key = MakeKey(this, m);
				this.usage.Add(key, usageType);
			}
			
			/// <summary>
			/// Yields null when no usage was recorded, since the Hashtable indexer returns null for
			/// a missing key.
			/// </summary>
			public string GetUsage(MessageType m)
			{
				string key = MakeKey(this, m);
				return (string)this.usage[key];
			}
		}
		
		public class MessageType
		{
			int id;
			string name;
			
			ArrayList contracts;
			
			public MessageType(int id, string name)
			{
				this.id = id;
				this.name = name;
				this.contracts = new ArrayList();
			}
	
			public int Id
			{
				get {
					return this.id;
				}
			}
			
			public string Name
			{
				get {
					return this.name;
				}
			}
			
			public ArrayList Contracts
			{
				get {
					return this.contracts;
				}
			}
			
			public void AddContract(Contract c)
			{
				this.Contracts.Add(c);
			}
		}
		
		/// <summary>
		/// Each Find method scans its list in order and returns the first match, or null. Name
		/// lookups use String.CompareTo, a culture-sensitive comparison in which 0 means equal.
		/// </summary>
		public Contract FindContract(int id)
		{
			foreach (Contract c in this.contracts)
			{
				if (c.Id == id)
				{
					return c;
				}
			}
			return null;
		}
		
		public Contract FindContract(string name)
		{
			foreach (Contract c in this.contracts)
			{
				if (c.Name.CompareTo(name) == 0)
				{
					return c;
				}
			}
			return null;
		}
		
		public MessageType FindMessage(int id)
		{
			foreach (MessageType m in this.messages)
			{
				if (m.Id == id)
				{
					return m;
				}
			}
			return null;
		}
		
		public MessageType FindMessage(string name)
		{
			foreach (MessageType m in this.messages)
			{
				if (m.Name.CompareTo(name) == 0)
				{
					return m;
				}
			}
			return null;
		}
		
		public Service FindService(int id)
		{
			foreach (Service s in this.services)
			{
				if (s.Id == id)
				{
					return s;
				}
			}
			return null;
		}
		
		public Service FindService(string name)
		{
			foreach (Service s in this.services)
			{
				if (s.Name.CompareTo(name) == 0)
				{
					return s;
				}
			}
			return null;
		}
		
		public Queue FindQueue(int id)
		{
			foreach (Queue q in this.queues)
			{
				if (q.Id == id)
				{
					return q;
				}
			}
			return null;
		}
		
		public Queue FindQueue(string name)
		{
			foreach (Queue q in this.queues)
			{
				if (q.Name.CompareTo(name) == 0)
				{
					return q;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Tries the two-part bracket pattern first, because the single-bracket pattern would also
		/// match a two-part name and capture its schema part instead. Input without brackets,
		/// including the "" used for DBNull, comes back unchanged.
		/// </summary>
		private string CleanProcName(string procNameIn)
		{
			SimpleRegex rx = new SimpleRegex(@"\[.*?\]\.\[(.*?)\]");
			if (rx.MatchText(procNameIn))
			{
				return rx[1];
			}
			SimpleRegex rxName = new SimpleRegex(@"\[(.*?)\]");
			if (rxName.MatchText(procNameIn))
			{
				return rxName[1];
			}
			return procNameIn;			
		}

		// Driver registers the metadata
		public void Populate(string connectionString)
		{
			string sql;
			DataSet dset;
			
			// All four object lists load before any link query, because the linking passes resolve
			// ids through the Find methods and skip rows whose ends were not found.
			sql = @"select message_type_id, name from sys.service_message_types";
			Helper.GenericMakeDset(connectionString, sql, "MESSAGES", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
				this.messages.Add(new MessageType((int)row[0], (string)row[1]));
			}
			
			// max_readers is cast to int in the query so the unboxing cast (int)row[4] matches the
			// boxed type. A NULL procedure becomes "" and a NULL reader count becomes 0.
			sql = @"select object_id,name,is_activation_enabled,activation_procedure,cast(max_readers as int) from sys.service_queues";
			Helper.GenericMakeDset(connectionString, sql, "QUEUES", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
				Queue q = new Queue((int)row[0], (string)row[1]);
				q.IsActivated = (bool)row[2];
				string proc = (row[3].GetType() == typeof(DBNull)) ? "" : (string)row[3];
				q.ActivationProc = this.CleanProcName(proc);
				q.MaxReaders = (row[4].GetType() == typeof(DBNull)) ? 0 : (int)row[4];
				
				this.Queues.Add(q);
			}
			
			sql = @"select service_id, name from sys.services";
			Helper.GenericMakeDset(connectionString, sql, "SERVICES", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
                this.services.Add(new Service((int)row[0], (string)row[1]));
			}
			
			sql = @"select service_contract_id, name from sys.service_contracts";
			Helper.GenericMakeDset(connectionString, sql, "CONTRACTS", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
				this.contracts.Add(new Contract((int)row[0], (string)row[1]));
			}
			
			// Wire up contracts and message types
			sql = @"select service_contract_id, message_type_id from sys.service_contract_message_usages";
			Helper.GenericMakeDset(connectionString, sql, "CONTRACTS", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
				int contractId = (int)row[0];
				int messageId = (int)row[1];
				Contract c = this.FindContract(contractId);
				MessageType m = this.FindMessage(messageId);
				
				if (c != null && m != null)
				{
					c.AddMessage(m);
				}

			}
						
			// usage (beginDialog or anything)
			
			sql = @"
select c.service_contract_id as Contract, m.message_type_id as Message, 
       case when mu.is_sent_by_initiator = 1 and mu.is_sent_by_target = 1 then 'ANY'
            when mu.is_sent_by_initiator = 1 then 'INITIATOR'      
            when mu.is_sent_by_target = 1 then 'TARGET'
            else '' end as SENT_BY
from  sys.service_contracts c 
left join sys.service_contract_message_usages mu on mu.service_contract_id = c.service_contract_id
left join sys.service_message_types m on m.message_type_id = mu.message_type_id
";
			// The CASE turns the two sent-by flags into the text later placed after SENT BY: both
			// flags give ANY, only the initiator flag gives INITIATOR, and only the target flag
			// gives TARGET.
			Helper.GenericMakeDset(connectionString, sql, "CONRACTS", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
				int contractId = (int)row[0];
				int messageId = (int)row[1];
				string usage = (string)row[2];
				MessageType m = this.FindMessage(messageId);
				Contract c = this.FindContract(contractId);
				c.AddUsage(m, usage);
			}
			
			// Link associated services to contracts
			sql = @"select service_id, service_contract_id from sys.service_contract_usages";
			Helper.GenericMakeDset(connectionString, sql, "SERVICES", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
				int serviceId = (int)row[0];
				int contractId = (int)row[1];
				Service s = this.FindService(serviceId);
				Contract c = this.FindContract(contractId);
				
				if (s != null && c != null)
				{
					s.AddContract(c);
				}
			}

			// Link associated services to queues
			sql = @"select service_id, service_queue_id from sys.service_queue_usages";
			Helper.GenericMakeDset(connectionString, sql, "QUEUES", out dset);
			foreach (DataRow row in dset.Tables[0].Rows)
			{
				int serviceId = (int)row[0];
				int queueId = (int)row[1];
				Service s = this.FindService(serviceId);
				Queue q = this.FindQueue(queueId);
				
				if (s != null && q != null)
				{
					s.AddQueue(q);
				}
			}
		}
		
		// Drops contract in a way that checks for existence, removing it
		// from the services that use it first.
		public String ScriptDropContract(String contractName)
		{
			// For contract C used by service S, the script is an IF EXISTS guard, then "alter
			// service S (drop contract C)", then DROP CONTRACT C, all in one begin/end block.
			String result = "";
			Contract c = this.FindContract(contractName);
			if (c != null)
			{
				result += String.Format(@"
IF EXISTS(SELECT 1 FROM sys.service_contracts WHERE Name = '{0}')
begin
", c.Name);
				foreach (Service s in c.Services)
				{
					// Services are altered first, so no service still refers to the contract when
					// it is dropped.
					result += String.Format("   alter service {0} (drop contract {1})\n", s.Name, c.Name);
				}
				result += String.Format(@"    DROP CONTRACT {0}
end", c.Name);
			}
			return result;
		}
		
		/// <summary>
		/// Drops every contract using the message through ScriptDropContract, then the message type
		/// itself. It then recreates each of those contracts from its remaining messages and adds
		/// it back to its services.
		/// </summary>
		public String ScriptDropMessage(String messageName)
		{
			String result = "";
			MessageType m = this.FindMessage(messageName);
			if (m != null)
			{
            foreach (Contract c in m.Contracts)
				{
					result += this.ScriptDropContract(c.Name);
				}
				
				result += String.Format(@"
IF EXISTS(SELECT 1 FROM sys.service_message_types WHERE Name = '{0}')
    drop message type {0}
", messageName);
				
				// Redefine the contracts without the message
                foreach (Contract c in m.Contracts)
				{
					// Example: contract C with A SENT BY INITIATOR and B SENT BY TARGET, when A is
					// dropped, gives "CREATE CONTRACT C (B SENT BY TARGET)". A contract left with
					// no messages is neither recreated nor re-added to services.
					List<String> otherMessages = new List<String>();
					foreach (MessageType om in c.Messages)
					{
						if (om.Name.CompareTo(messageName) != 0)
						{
							string sentBy = c.GetUsage(om);
							string messageDef = String.Format("{0} SENT BY {1}", om.Name, sentBy);
							otherMessages.Add(messageDef);
						}
					}
					
					if (otherMessages.Count > 0)
					{
						string messageDefs = String.Join(",", otherMessages.ToArray());
						result += String.Format("CREATE CONTRACT {0} ({1})\n", c.Name, messageDefs);
						foreach (Service s in c.Services)
						{
							result += String.Format("alter service {0} (add contract {1})\n", s.Name, c.Name);
						}
					}
				}
			}
			return result;
		}
		
    /// <summary>
    /// Each queue of the service wraps the drop in one more "if not exists" test, indented a
    /// further four spaces, so the drop runs only when every queue is empty. With queues Q1 and Q2
    /// there are two nested tests, and drop service sits at eight spaces. An unknown service yields
    /// only the leading comment line.
    /// </summary>
    public String ScriptDropService(String serviceName)
    {
			Service s = this.FindService(serviceName);
			String result = "-- Cannot drop service unless queue(s) empty\n";
			String indent = "";
      if (s != null)
      {
				foreach (Queue q in s.Queues)
				{
				 result += String.Format("{1}if not exists (select 1 from {0})\n", q.Name, indent);
				 indent += "    ";
				}
				result += String.Format("{1}drop service {0}\n", s.Name, indent);
      }
      return result;
    }

    public String ScriptDropQueue(String queueName)
    {
			// Guards everything by the queue's existence and emptiness, and drops each bound
			// service before the queue in the same block. A queue unknown to the collection still
			// gets the guarded DROP QUEUE, with no service drops.
			String result = String.Format(@"
IF EXISTS( SELECT 1 FROM sys.service_queues WHERE Name = '{0}' )
    IF NOT EXISTS ( SELECT 1 FROM [{0}] )
    BEGIN
", queueName);
			Queue q = this.FindQueue(queueName);
			if (q != null)
			{
				foreach (Service s in q.Services)
				{
				 result += String.Format(@"
        IF EXISTS ( SELECT 1 FROM sys.services WHERE Name = '{0}' )
            DROP SERVICE [{0}]   
 ", s.Name);
				}
			}
			result += String.Format(@"
        DROP QUEUE [{0}]
   END
 ", queueName);
      return result;
    }
	}
}
