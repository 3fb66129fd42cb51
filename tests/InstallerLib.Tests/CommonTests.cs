/*
 * Checks the command and view-model helpers: how RelayCommand<T> gates calls and handles its
 * parameter, the parameterless RelayCommand and its change event, and RaisePropertyChanged on
 * ViewModelBase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using InstallerLib.Common;
using Xunit;

namespace InstallerLib.Tests
{
    public class CommonTests
    {
        [Fact]
        public void PredicateGatesExecuteAndNullBecomesDefault()
        {
            var seen = new List<int>();
            // The predicate rejects 2, so of the three calls only 1 and the null reach seen, with
            // the null passed as the default 0.
            var command = new RelayCommand<int>(seen.Add, value => value != 2);

            command.Execute(1);
            command.Execute(2);
            command.Execute(null);

            Assert.Equal(new[] { 1, 0 }, seen);
            Assert.False(command.CanExecute(2));
        }

        [Fact]
        public void ParameterOfAnotherTypeThrows()
        {
            var command = new RelayCommand<int>(value => { });

            // A string given to an int command is refused by both Execute and CanExecute rather
            // than converted.
            Assert.Throws<ArgumentException>(() => command.Execute("1"));
            Assert.Throws<ArgumentException>(() => command.CanExecute("1"));
        }

        [Fact]
        public void ParameterlessCommandFollowsCanExecuteAndRaisesChange()
        {
            int runs = 0;
            bool enabled = false;
            var command = new RelayCommand(() => runs++, () => enabled);
            object sender = null;
            command.CanExecuteChanged += (s, e) => sender = s;

            // Ignored while enabled is false; the later call runs once and does not use its
            // parameter.
            command.Execute(null);
            enabled = true;
            command.RaiseCanExecuteChanged();
            command.Execute("ignored");

            Assert.Equal(1, runs);
            // The change event passes the command itself as its sender.
            Assert.Same(command, sender);
        }

        /// <summary>
        /// Subclass that gives the test a way to raise Name through ViewModelBase.
        /// </summary>
        private class NameViewModel : ViewModelBase
        {
            public void Rename()
            {
                RaisePropertyChanged("Name");
            }
        }

        [Fact]
        public void RaisePropertyChangedReachesHandler()
        {
            var viewModel = new NameViewModel();
            PropertyChangedEventArgs raised = null;
            viewModel.PropertyChanged += (s, e) => raised = e;

            viewModel.Rename();

            Assert.Equal("Name", raised.PropertyName);
        }
    }
}
