/*
 * Turns two delegates into an ICommand for WPF binding, passing the command parameter to each; a
 * null execute delegate makes Execute do nothing, and a null predicate leaves the command always
 * enabled.
 */
using System;
using System.Windows.Input;

namespace ActOutlookAddIn.WPF
{
	public class CommandBase : ICommand
	{
		public CommandBase(Func<object, bool> canInvoke, Action<object> execute)
		{
			_canInvoke = canInvoke;
			_invoke = execute;
		}

		public event EventHandler CanExecuteChanged
		{
			// Handlers subscribe to WPF's global requery event, so enabled state refreshes without
			// being raised by hand.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public virtual void Execute(object context)
		{
			if (_invoke != null) _invoke(context);
		}

		public virtual bool CanExecute(object context)
		{
			if (_canInvoke != null) return _canInvoke(context);
			return true;
		}

		private Func<object, bool> _canInvoke = null;
		private Action<object> _invoke = null;
	}
}
