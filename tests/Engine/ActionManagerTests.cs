/*
 * Drives the editor's undo history with actions that only write what is done to them into a shared
 * log, so the order of Do, Undo and Redo calls can be compared with expected lists. The tests
 * cover grouping actions into named operations, replay order, loss of the redo history when a new
 * action is added, and the rules for opening and closing operations.
 */
using System;
using System.Collections.Generic;
using Jalromex.Editors;
using Xunit;
using EditorAction = Jalromex.Editors.Action;

namespace Tests.Engine
{
	public class ActionManagerTests
	{
		// An edit that writes what is done to it into a shared log
		private class Edit : EditorAction
		{
			private string mName;
			private List<string> mLog;

			public Edit(string name, List<string> log)
			{
				mName = name;
				mLog = log;
			}

			public string GetName()
			{
				return mName;
			}

			public void Do()
			{
				mLog.Add("do " + mName);
			}

			public void Undo()
			{
				mLog.Add("undo " + mName);
			}

			public void Redo()
			{
				mLog.Add("redo " + mName);
			}
		}

		[Fact]
		public void AddingDoesTheActionAndUndoAndRedoReplayAWholeOperation()
		{
			List<string> log = new List<string>();
			ActionManager manager = new ActionManager();

			manager.StartNewOperation("paint");
			manager.AddAction(new Edit("a", log));
			manager.AddAction(new Edit("b", log));
			manager.EndCurrentOperation();
			manager.AddAction(new Edit("c", log));	// an operation of its own
			Assert.Equal(new[] { "do a", "do b", "do c" }, log);
			Assert.Equal(2, manager.NumUndoOperations);
			// Undo names are numbered from 1 in the order the operations were made. An action
			// added outside an operation takes the action's own name.
			Assert.Equal("1: paint", manager.GetUndoOpName(0));
			Assert.Equal("2: c", manager.GetUndoOpName(1));

			log.Clear();
			manager.Undo();
			manager.Undo();
			// Each Undo goes back one whole operation, and inside "paint" the actions are undone
			// in reverse order, b before a.
			Assert.Equal(new[] { "undo c", "undo b", "undo a" }, log);
			Assert.Equal(0, manager.NumUndoOperations);

			log.Clear();
			manager.Redo();
			// Redo replays the operation's actions in their first order, so "c" is left as the
			// only redo entry.
			Assert.Equal(new[] { "redo a", "redo b" }, log);
			Assert.Equal("2: c", manager.GetRedoOpName(0));

			// a new edit drops what was left to redo
			manager.AddAction(new Edit("d", log));
			Assert.Equal(0, manager.NumRedoOperations);
			Assert.Equal(2, manager.NumUndoOperations);
		}

		[Fact]
		public void OperationsDoNotNestAndAnEmptyOneLeavesNoHistory()
		{
			List<string> log = new List<string>();
			ActionManager manager = new ActionManager();

			// With no operation open, ending one is an error; starting one while another is open
			// is an error too.
			Assert.Throws<Exception>(() => manager.EndCurrentOperation());

			manager.StartNewOperation("empty");
			Assert.True(manager.OperationPending);
			Assert.Throws<Exception>(() => manager.StartNewOperation("inner"));
			manager.EndCurrentOperation();
			Assert.False(manager.OperationPending);
			// An operation that got no actions is not recorded in the undo history.
			Assert.Equal(0, manager.NumUndoOperations);

			// nothing is undone while an operation is open
			manager.AddAction(new Edit("a", log));
			manager.StartNewOperation("open");
			manager.Undo();
			Assert.Equal(new[] { "do a" }, log);
			Assert.Equal(1, manager.NumUndoOperations);
		}
	}
}
