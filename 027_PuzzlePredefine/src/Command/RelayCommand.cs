using System;
using System.Windows;
using System.Windows.Input;

namespace Puzzle.Predefine.Command
{
#pragma warning disable 1591

    /// <summary>
    /// Relay Command
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand{T}" /> class and the command can always be executed.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <exception cref="ArgumentNullException">If the execute argument is null.</exception>
        public RelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand{T}" /> class and the command can always be executed.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        /// <exception cref="ArgumentNullException">If the execute argument is null.</exception>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Returns the Command Name
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// Returns the Command Name
        /// </summary>
        /// <returns>The Command Name</returns>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(CommandName))
            {
                return base.ToString();
            }

            return CommandName;
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>true if this command can be executed; otherwise, false.</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T. A mismatched type throws InvalidCastException, and null
            // throws when T is a value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, which WPF raises on input and focus
            // changes and which holds them weakly. Without a predicate the command is always
            // enabled, so handlers are dropped.
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }

            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            // Re-checks the predicate so direct calls honour it too.
            if (CanExecute(parameter))
            {
                _execute((T)parameter);
            }
        }
    }

    /// <summary>
    /// Relay Command
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand" /> class and the command can always be executed.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <exception cref="ArgumentNullException">If the execute argument is null.</exception>
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand" /> class.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        /// <exception cref="ArgumentNullException">If the execute argument is null.</exception>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>true if this command can be executed; otherwise, false.</returns>
        public bool CanExecute(object parameter)
        {
            // The parameter is ignored. This command is not hooked to CommandManager, so the UI
            // re-queries it only when RaiseCanExecuteChanged is called.
            return this.canExecute == null || this.canExecute();
        }

        /// <summary>
        /// Execute it.
        /// </summary>
        public void Execute()
        {
            // Convenience overload for code callers that passes null.
            this.Execute(null);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            if (this.CanExecute(parameter))
            {
                this.execute();
            }
        }

        /// <summary>
        /// Force to raise can execute change.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                // Dispatcher.Invoke runs handlers on the UI thread and blocks the caller until
                // they finish, so this can be called from worker threads. It requires
                // Application.Current and throws outside a WPF application.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.CanExecuteChanged(this, new EventArgs());
                });
            }
        }

        /// <summary>
        /// Returns the Command Name
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// Returns the Command Name
        /// </summary>
        /// <returns>The Command Name</returns>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(CommandName))
            {
                return base.ToString();
            }

            return CommandName;
        }
    } 

#pragma warning restore 1591
}
