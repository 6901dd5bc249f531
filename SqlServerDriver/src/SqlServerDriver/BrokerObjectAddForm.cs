/*
 * Builds a Service Broker T-SQL script from the names typed or picked in this dialog, checked
 * against the loaded BrokerObjectCollection. MakeScript classes each name as blank, existing or
 * new, then appends template text in a fixed order: message type, contract, activation procedure
 * and queue, service, optional test sender. Refresh shows the script, Copy puts it on the
 * clipboard, and Done stores it in Script. Picking or typing a queue refills the activation fields
 * from that queue's stored settings.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace SqlServerDriver
{
    public partial class BrokerObjectAddForm : Form
    {
        /// <summary>
        /// Guarded by IF NOT EXISTS, so it is emitted for existing message types as well and does
        /// nothing when the name is already defined.
        /// </summary>
        private const string TMPL_1 = @"
IF NOT EXISTS (SELECT 1 from sys.service_message_types where Name='{0}') 
    CREATE MESSAGE TYPE [{0}]
";
        /// <summary>
        /// {1} is a comma-separated list of "[message] SENT BY usage" fragments; the NOT EXISTS
        /// guard only skips creation if a contract of that name still exists when the batch runs.
        /// </summary>
        private const string TMPL_2 = @"
IF NOT EXISTS (SELECT 1 from sys.service_contracts where Name='{0}')
    CREATE CONTRACT [{0}] ({1})
";
        private const string TMPL_3 = @"
    ALTER SERVICE [{0}] (ADD CONTRACT [{1}])
";
        /// <summary>
        /// {1} is either empty or the TMPL_5 activation clause, so one template covers queues with
        /// and without activation.
        /// </summary>
        private const string TMPL_4 = @"
IF NOT EXISTS (SELECT 1 from sys.service_queues where Name='{0}')
    CREATE QUEUE [{0}] {1}
";
        private const string TMPL_5 = @"
      WITH ACTIVATION (STATUS = ON, PROCEDURE_NAME = [{0}], 
                       MAX_QUEUE_READERS = {1}, EXECUTE AS SELF)
";
        private const string TMPL_6 = @"
IF NOT EXISTS (SELECT 1 from sys.services where Name='{0}')
    CREATE SERVICE [{0}] ON QUEUE [{1}]
";
        /// <summary>
        /// TMPL_7 and TMPL_8 detach and reattach a contract on a service; MakeScript wraps the drop
        /// and re-create of a known contract between them.
        /// </summary>
        private const string TMPL_7 = @"
IF EXISTS (SELECT 1 from sys.services where Name='{0}')
   alter service [{0}] (drop contract [{1}])
";

        private const string TMPL_8 = @"
IF EXISTS (SELECT 1 from sys.services where Name='{0}')
   alter service [{0}] (add contract [{1}])
";
        /// <summary>
        /// The body runs through exec('...'), so every single quote inside it is doubled; any edit
        /// to this text must keep that doubling or the outer string ends early. {0} is the
        /// procedure name and {1} the queue it receives from.
        /// </summary>
        private const string TMPL_PROC = @"
IF OBJECT_ID('{0}') IS NULL 
exec ('
CREATE PROCEDURE [{0}]
AS
    declare		@ConversationHandle uniqueidentifier 
    declare		@MessageBody varbinary(max)
    declare		@MessageType sysname

    set nocount on    
    while 1=1
    begin
        begin transaction
        ;
        waitfor(
        RECEIVE top(1) -- just handle one message at a time
                	@MessageType = message_type_name,  --the type of message received
                	@MessageBody = message_body,      -- the message contents
                	@ConversationHandle = conversation_handle    -- the identifier of the dialog this message was received on
                	FROM [{1}]
        ), TIMEOUT 5000        -- 5000 = 5s. Adjust as required
        -- break the loop when the queue is empty
    	if (@@ROWCOUNT = 0)
        begin
            rollback transaction
    		BREAK
        end 
        
        IF (@MessageType = ''http://schemas.microsoft.com/SQL/ServiceBroker/EndDialog'')
        BEGIN
        	End Conversation @ConversationHandle
        END
        -- else
        -- IF (@MessageType = ''XXXX'')  
        -- BEGIN
        -- TODO: add special message processing
        -- END
        else
        BEGIN
            Print ''{0}''+'' Message Type = ''+@MessageType+'' ''+ cast(@MessageBody as varchar(max))
        	  End Conversation @ConversationHandle
        END
        commit transaction
    end
')
";
        // Templates for simple test procedure
        private const string TMPL_TESTPROC = @"
IF OBJECT_ID('{0}') IS NULL 
exec('    
    CREATE PROCEDURE [{0}]
    	@user_msg VARCHAR(max)
    AS
        DECLARE @ConversationHandle uniqueidentifier, @msg VarChar(8000);
        
        BEGIN DIALOG CONVERSATION @ConversationHandle
        FROM SERVICE {1}
          TO SERVICE ''{1}''
          ON CONTRACT {2}
        WITH ENCRYPTION = OFF;
     
       ;SEND ON CONVERSATION @ConversationHandle MESSAGE TYPE {3} (@user_msg);
       
    ')
";
        private const string HELP_TEXT=@"
Help

Use this Dialog to create a script to add new messages, contracts, queues 
and services. If you are adding a new object enter the name in relevant 
text box. Otherwise use the [...] buttons to select from existing items.

You do not always need to fill in all of the boxes. eg. when you
add a new message to a service you probably will not need to enter 
anything for the queue.

Press [ Refresh ] to view the current script and [ Copy ] to update the 
clipboard with the script.

Refer to external Service broker documentation for background on the 
check-box items and Max readers option.
";
        /// <summary>
        /// Lookup source for every Find call; shared with each PickObjectForm this dialog opens.
        /// </summary>
        private BrokerObjectCollection brokerObjects;
        /// <summary>
        /// Stays empty until Done produces a script without an exception.
        /// </summary>
        private string script;

        public BrokerObjectAddForm(BrokerObjectCollection brokerObjects)
        {
            InitializeComponent();
            this.brokerObjects = brokerObjects;
            this.script = "";
            // Both boxes checked gives the SENT BY ANY default for the contract fragment.
            this.checkTgt.Checked = true;
            this.checkInit.Checked = true;

            textHelp.Text = HELP_TEXT;

            // Must follow the collection assignment, because SetActivationStatus looks the queue
            // up in brokerObjects.
            SetActivationStatus();
        }

        public string Script
        {
            get
            {
                return script;
            }
        }

        /// <summary>
        /// Each object gets a state: -1 when its box is blank, 0 when the name is found in
        /// brokerObjects, 1 when it is new. The states, not the raw text, choose which templates
        /// are appended, and the service step reads the queue and contract states, so the order of
        /// the sections matters. Throws when a new service has no queue.
        /// </summary>
        private string MakeScript()
        {
            string sb = "";

            string message = this.textMessage.Text;
            string contract = this.textContract.Text;
            string service = this.textService.Text;
            string queue = this.textQueue.Text;
            string proc = this.textProc.Text;

            int messageState = 
                (message.Length > 0)
                    ? (brokerObjects.FindMessage(message)!=null)
                            ? 0 : 1
                    : -1;
            int contractState = 
                (contract.Length > 0)
                    ? (brokerObjects.FindContract(contract) != null)
                            ? 0 : 1
                    : -1;
            int serviceState =
                   (service.Length > 0)
                        ? (brokerObjects.FindService(service) != null)
                            ? 0 : 1
                        : -1;
            int queueState = 
                    (queue.Length > 0)
                        ? (brokerObjects.FindQueue(queue) != null)
                            ? 0 : 1
                        : -1;
            // Messages
            if (messageState != -1)
            {
                sb += string.Format(TMPL_1, message);
            }

            // Contract
            string msgForSb = (messageState == -1) ? "DEFAULT" : message;
            // Both boxes or neither give ANY; only one gives INITIATOR or TARGET. Example: message
            // M1, new contract C1, only initiator checked, yields CREATE CONTRACT [C1] ([M1] SENT
            // BY INITIATOR).
            string sentBy = (this.checkInit.Checked && this.checkTgt.Checked)
                ? "ANY"
                : (this.checkInit.Checked)
                  ? "INITIATOR"
                  : (this.checkTgt.Checked)
                    ? "TARGET"
                    : "ANY";
            switch (contractState)
            {
                // With no message typed, msgForSb is DEFAULT, so the contract is created as
                // [DEFAULT] SENT BY usage.
                case 1:  // new contract
                    {
                        string frag = string.Format("[{0}] SENT BY {1}", msgForSb, sentBy);
                        sb += string.Format(TMPL_2, contract, frag);
                        break;
                    }
                // A contract's message list cannot be added to in place, so the script detaches it
                // from every service, drops it, re-creates it with its old messages plus the new
                // one, and then reattaches the same services.
                case 0:  // known contract - re-create
                    {
                        List<string> msgList = new List<string>();
                        BrokerObjectCollection.Contract bc = brokerObjects.FindContract(contract);
                        // Must remove services before dropping contract
                        foreach (BrokerObjectCollection.Service svc in bc.Services)
                        {
                            sb += string.Format(TMPL_7, svc.Name, bc.Name);
                        }
                        sb += string.Format("    DROP CONTRACT [{0}]", bc.Name);

                        // create a list of existing messages and settings
                        foreach (BrokerObjectCollection.MessageType msg in bc.Messages)
                        {
                            // Keeps each existing message's original SENT BY usage, so only the
                            // added message takes the checkbox settings.
                            string usage = bc.GetUsage(msg);
                            string frag = string.Format("[{0}] SENT BY {1}", msg.Name, usage);
                            msgList.Add(frag);
                        }
                        // Add new message type statement
                        msgList.Add(string.Format("[{0}] SENT BY {1}", msgForSb, sentBy));

                        // Use this to create SQL
                        string frags = string.Join(",", msgList.ToArray());

                        // Re-create the contract
                        sb += string.Format(TMPL_2, contract, frags);

                        // Restore services
                        foreach (BrokerObjectCollection.Service svc in bc.Services)
                        {
                            sb += string.Format(TMPL_8, svc.Name, bc.Name);
                        }
                        break;
                    }
                default:  // No change to contract
                    break;
            }

            // Queue and proc
            if (queueState != -1)
            {
                // Stays empty when no procedure is named, giving a plain CREATE QUEUE.
                string activatorFragment = "";
                if (proc.Length > 0)
                {
                    int desiredReaders = 0;
                    try
                    {
                        // Blank or non-numeric text throws FormatException and very large numbers
                        // throw OverflowException; both fall back to one reader.
                        desiredReaders = System.Convert.ToInt32(textReaders.Text);
                    }
                    catch (FormatException)
                    {
                        desiredReaders = 1;
                    }
                    catch (OverflowException)
                    {
                        desiredReaders = 1;
                    }
                    // Accepted range is 1 to 25. Example: "4" stays 4, while "0", "30" or "abc"
                    // all become 1.
                    if (desiredReaders <= 0 || desiredReaders > 25)
                    {
                        desiredReaders = 1;
                    }
                    activatorFragment = string.Format(TMPL_5, proc, desiredReaders);
                    // The procedure text is appended before the queue, so the procedure object is
                    // created ahead of the queue that activates it.
                    sb += string.Format(TMPL_PROC, proc, queue);
                }
                sb += string.Format(TMPL_4, queue, activatorFragment);
            }

            // Service
            if (serviceState != -1)
            {
                // An existing service may be named without a queue; it then only gets contracts
                // added.
                if ((queueState == -1) && serviceState == 1)
                {
                    throw new Exception("Can't add a new service without a queue");
                }
                if (queueState != -1)
                {
                    // Also emitted for an existing service, where the NOT EXISTS guard makes it
                    // inert.
                    sb += string.Format(TMPL_6, service, queue);
                }
                // A service already bound to a known contract was re-attached by TMPL_8 above.
                if (contractState != -1 && (contractState == 1 || !brokerObjects.FindContract(contract).Services.Contains(brokerObjects.FindService(service))))
                {
                    // For a new contract this binds the service to it; for a known one it covers
                    // services that were not already reattached.
                    sb += string.Format(TMPL_3, service, contract);
                }
            }

            #region Generate test send procedure
            // Needs message, service and contract all filled in, since each is a parameter of
            // TMPL_TESTPROC.
            if (checkGenerateTest.Checked && messageState != -1 && serviceState != -1 && contractState != -1)
            {
                // Example: message M1 gives a procedure named TEST_SEND_M1.
                string testName = string.Format("TEST_SEND_{0}", message);
                sb += string.Format(TMPL_TESTPROC, testName, service, contract, message);
            }
            #endregion
            return sb;

        }  /* MakeScript() */

        #region Form controls
        /// <summary>
        /// On success the script is stored and the dialog result becomes OK. On an exception the
        /// warning box shows its message and Script keeps its earlier value.
        /// </summary>
        private void BtnOk_Click(object sender, EventArgs e)
        {
            try
            {
                script = MakeScript();
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Could not generate a safe script", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Enables the activation controls only while the queue box has text. A known queue
        /// overwrites the procedure and reader boxes with its stored values; an unknown non-empty
        /// name keeps whatever was typed; an empty queue clears both boxes.
        /// </summary>
        private void SetActivationStatus()
        {
            // Activation options only active when a queue is named
            bool canBeActive = (textQueue.Text.Length > 0);
            textProc.Enabled = canBeActive;
            textReaders.Enabled = canBeActive;
            checkActivate.Enabled = canBeActive;
            groupActivation.Enabled = canBeActive;

            // Set the text boxes from queue
            BrokerObjectCollection.Queue q = brokerObjects.FindQueue(textQueue.Text);
            if (q != null)
            {
                textProc.Text = q.ActivationProc;
                textReaders.Text = q.MaxReaders.ToString();
            }
            else
            {
                if (textQueue.Text.Length == 0)
                {
                    textProc.Text = "";
                    textReaders.Text = "";
                }

            }
        }

        /// <summary>
        /// Closes with a Cancel result and leaves Script as it was.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Opens the picker in contract mode with the current text, and only an OK result replaces
        /// the box; the picker is disposed after it closes.
        /// </summary>
        private void BtnPickContract_Click(object sender, EventArgs e)
        {
            TextBox targetTextBox = this.textContract;
            string current = targetTextBox.Text;
            // The character argument selects the object kind the picker lists: C, M, S or Q in the
            // four pick handlers.
            PickObjectForm dialog = new PickObjectForm(brokerObjects,'C',current);
            dialog.ShowDialog();
            if (dialog.DialogResult == DialogResult.OK)
            {
                targetTextBox.Text = dialog.SelectedObjectName;
            }
            dialog.Dispose();
        }

        private void BtnPickMessage_Click(object sender, EventArgs e)
        {
            TextBox targetTextBox = this.textMessage;
            string current = targetTextBox.Text;
            PickObjectForm dialog = new PickObjectForm(brokerObjects, 'M', current);
            dialog.ShowDialog();
            if (dialog.DialogResult == DialogResult.OK)
            {
                targetTextBox.Text = dialog.SelectedObjectName;
            }
            dialog.Dispose();
        }

        private void BtnPickService_Click(object sender, EventArgs e)
        {
            TextBox targetTextBox = this.textService;
            string current = targetTextBox.Text;
            PickObjectForm dialog = new PickObjectForm(brokerObjects, 'S', current);
            dialog.ShowDialog();
            if (dialog.DialogResult == DialogResult.OK)
            {
                targetTextBox.Text = dialog.SelectedObjectName;
            }
            dialog.Dispose();
        }

        private void BtnPickQueue_Click(object sender, EventArgs e)
        {
            TextBox targetTextBox = this.textQueue;
            string current = targetTextBox.Text;
            PickObjectForm dialog = new PickObjectForm(brokerObjects, 'Q', current);
            dialog.ShowDialog();
            if (dialog.DialogResult == DialogResult.OK)
            {
                targetTextBox.Text = dialog.SelectedObjectName;
                // The activation fields are refilled here as well as in the TextChanged handler
                // fired by the line above; with an unknown name they are left unchanged.
                BrokerObjectCollection.Queue q = brokerObjects.FindQueue(dialog.SelectedObjectName);
                if (q != null)
                {
                    textProc.Text = q.ActivationProc;
                    textReaders.Text = q.MaxReaders.ToString();
                }
            }
            dialog.Dispose();
        }

        /// <summary>
        /// Regenerates from the current fields; a failure message is written into the script box in
        /// place of the script.
        /// </summary>
        private void BtnTest_Click(object sender, EventArgs e)
        {
            try
            {
                string fullScript = MakeScript();
                this.textScript.Text = fullScript;
            }
            catch (Exception ex)
            {
                textScript.Text = "Could not generate a safe script\r\n\r\n" + ex.Message;
            }
        }
        /// <summary>
        /// Compares a freshly built script with the one on screen, because the fields may have
        /// changed since the last Refresh. Yes replaces the shown text, No copies the older text as
        /// displayed.
        /// </summary>
        private void BtnCopy_Click(object sender, EventArgs e)
        {
            // Gather all changes made (may not have pressed test)
            string fullScript;
            try
            {
                fullScript = MakeScript();
            }
            catch (Exception ex)
            {
                // Nothing is copied when the current fields cannot produce a script, even if an
                // older script is still shown.
                MessageBox.Show(this, ex.Message, "Could not generate a safe script", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (fullScript != this.textScript.Text)
            {
                string message = "Refresh script before copying to clipboard?\n" +
                            "Press [ No ] to copy the script as shown";
                DialogResult dr = MessageBox.Show(message, "Script shown requires refresh",
                                     MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    this.textScript.Text = fullScript;
                }
            }
            // Copy script to clipboard
            if (this.textScript.Text.Length > 0)
            {
                // The length check keeps Clipboard.SetText, which rejects an empty string, from
                // being called with an empty box.
                Clipboard.SetText(this.textScript.Text);
            }
        }

        private void TextQueue_TextChanged(object sender, EventArgs e)
        {
            // Runs on every keystroke, so the activation fields follow the queue name as it is
            // typed.
            SetActivationStatus();
        }
        #endregion

    }  /* class BrokerObjectAddForm */

} /* namespace */
