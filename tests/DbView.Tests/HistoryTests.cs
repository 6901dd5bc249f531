/*
 * Checks the back-navigation history: what NavigateBack returns after a state added as not kept,
 * and how adding a state after going back drops the later ones. It also checks that a built-in
 * command rebuilt from its XML memo keeps its command, name and help text. State builds each
 * DbViewState from one command string, with the name Local.
 */
using Xunit;

namespace DbView.Tests
{
    public class HistoryTests
    {
        static DbViewState State(string command)
        {
            return new DbViewState(command, "Local", "", command, 0);
        }

        [Fact]
        public void BackAfterAnUnwantedStateReturnsTheCurrentOneFirst()
        {
            DbViewStateHistory history = new DbViewStateHistory();
            history.Add(State("Tables"), true);
            history.Add(State("Fields"), true);
            // TableSource is added with false, so the first step back returns Fields, the last
            // kept state, instead of going past it; going back from the oldest state stays on
            // Tables.
            history.Add(State("TableSource"), false);

            Assert.Equal("Fields", history.NavigateBack(false).Command.ToString());
            Assert.Equal("Tables", history.NavigateBack(false).Command.ToString());
            Assert.Equal("Tables", history.NavigateBack(false).Command.ToString());
        }

        [Fact]
        public void AVisitAfterGoingBackDropsTheStatesAboveIt()
        {
            DbViewStateHistory history = new DbViewStateHistory();
            history.Add(State("Tables"), true);
            history.Add(State("Fields"), true);
            history.NavigateBack(false);
            // Going back to Tables and then adding Views drops Fields. The memos list the newest
            // state first, numbered from 1, and the current index 0 points at Views.
            history.Add(State("Views"), true);

            int current;
            string[] memos = history.GetHistoryMemoStrings(out current);
            Assert.Equal(new[] { "1:Local.Views", "2:Local.Tables" }, memos);
            Assert.Equal(0, current);
        }

        [Fact]
        public void ABuiltInCommandReadBackFromItsMemoKeepsItsNameAndHelp()
        {
            // The command's XML is passed in as the command text, so the state's Command is parsed
            // back from it.
            Command tables = State(new Command(Commands.Cmnd.Tables).ToXml()).Command;
            Assert.Equal(Commands.Cmnd.Tables, tables.Cmd);
            Assert.Equal("Tables", tables.Name);
            // ResetHelp fills the repository before the help for Tables is read.
            Commands.ResetHelp(CommandHelpRepository.Instance);
            Assert.Equal("List the tables in the database", CommandHelpRepository.Instance.GetHelp(tables));
        }
    }
}
