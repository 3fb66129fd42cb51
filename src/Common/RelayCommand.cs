/*
 * Adapts delegates to ICommand. The generic class accepts a parameter only if it is null or a T,
 * turns null into default(T), and passes the value to an optional predicate and then to the
 * action. Execute runs the action only when CanExecute agrees. The non-generic class wraps
 * parameterless delegates and ignores the parameter. CanExecuteChanged fires only when
 * RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace InstallerLib.Common
{
    public class RelayCommand<T>
        : ICommand
    {
        private Action<T> action;
        private Func<T, bool> func;

        public RelayCommand(Action<T> action)
            : base()
        {
            this.action = action;
        }


        public RelayCommand(Action<T> action, Func<T, bool> func)
        {
            this.action = action;
            this.func = func;
        }

        public bool CanExecute(object parameter)
        {
            bool isCommandExecute = true;
            // For a value-type T a null parameter becomes default(T): RelayCommand<int> given null
            // passes 0 to the predicate, while a string parameter throws ArgumentException.
            T input = default(T);
            if (parameter != null && !(parameter is T))
            {
                throw new ArgumentException("Wrong parameter type.", "parameter");
            }

            if (parameter != null)
            {
                input = (T)parameter;
            }

            if (func != null)
            {
                isCommandExecute = func.Invoke(input);
            }

            return isCommandExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            T input = default(T);
            if (parameter != null && !(parameter is T))
            {
                throw new ArgumentException("Wrong parameter type.", "parameter");
            }

            if (parameter != null)
            {
                input = (T)parameter;
            }

            // The converted value is passed back in, so CanExecute repeats the type check; with no
            // predicate it returns true.
            if (CanExecute(input))
            {
                action(input);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }

    public class RelayCommand
        : RelayCommand<object>
    {
        public RelayCommand(Action action)
            : base(obj => //turn parameterless delegate into 1-object wannabe
            {
                if (action != null)
                {
                    action.Invoke();
                }
            })
        {
        }

        /// <summary>
        /// A null canExecute makes the command always executable; a null action makes Execute do
        /// nothing.
        /// </summary>
        public RelayCommand(Action action, Func<bool> canExecute)
            : base(
            obj => //turn parameterless delegate into 1-object wannabe
            {
                if (action != null)
                {
                    action.Invoke();
                }
            },
            obj => //turn parameterless delegate into 1-object wannabe
            {
                return canExecute == null || canExecute.Invoke();
            })
        {
        }
    }
}
