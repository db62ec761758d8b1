/*
 * Wraps an action and an optional predicate as a WPF ICommand, so a view can bind a control to
 * view-model code that takes no command parameter.
 */
using System;
using System.Windows.Input;

namespace AnswerCardScanner.Update.Download
{
    public class DelegateCommand : ICommand
    {
        private readonly Action ExecuteAction;
        /// <summary>
        /// When this is null, CanExecute reports true on every call.
        /// </summary>
        private readonly Func<bool> CanExecuteFunc;

        public DelegateCommand(Action executeAction)
            : this(executeAction, null)
        {

        }

        public DelegateCommand(Action executeAction, Func<bool> canExecuteFunc)
        {
            this.ExecuteAction = executeAction;
            this.CanExecuteFunc = canExecuteFunc;
        }

        public void CanExecute()
        {
            this.CanExecute(null);
        }

        public bool CanExecute(object parameter)
        {
            if (this.CanExecuteFunc == null)
            {
                return true;
            }
            return this.CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged;

        public void Execute()
        {
            this.Execute(null);
        }
        /// <summary>
        /// The parameter is ignored, and a command built with a null action does nothing when
        /// executed.
        /// </summary>
        public void Execute(object parameter)
        {
            if (this.ExecuteAction == null)
            {
                return;
            }
            this.ExecuteAction();
        }
    }
}
