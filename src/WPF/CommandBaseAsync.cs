/*
 * Async counterpart of the delegate command: Execute awaits the task-returning delegate, and
 * because nothing hooks WPF requery, bound controls only re-check CanExecute when RaiseChanged is
 * called.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ActOutlookAddIn.WPF
{
	public class CommandBaseAsync : ICommand
	{
		public CommandBaseAsync(Func<object, bool> canInvoke, Func<object, Task> action)
		{
			this.CanInvoke = canInvoke;
			this.Invoke = action;
		}

		public event EventHandler CanExecuteChanged;

		private Func<object, bool> CanInvoke { get; set; }
		private Func<object, Task> Invoke { get; set; }

		public bool CanExecute(object parameter)
		{
			// A null predicate disables the command, the reverse of the synchronous version.
			return this.CanInvoke != null && this.CanInvoke(parameter);
		}

		public async void Execute(object parameter)
		{
			if (this.Invoke != null)
				await this.Invoke(parameter);
		}

		public void RaiseChanged()
		{
			if (this.CanExecuteChanged == null) return;

			this.CanExecuteChanged(this, EventArgs.Empty);
		}
	}
}
