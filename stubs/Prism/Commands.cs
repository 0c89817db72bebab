// Stands in for Prism.Core's DelegateCommand, DelegateCommand<T> and their base (Prism.Commands).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
	public abstract class DelegateCommandBase : ICommand
	{
		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// This raises on the calling thread, while Prism's posts the event to the synchronization
		/// context captured when the command was made if called from another thread.
		/// </summary>
		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

		bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
		void ICommand.Execute(object parameter) => Execute(parameter);
		protected abstract bool CanExecute(object parameter);
		protected abstract void Execute(object parameter);

		// () => Owner.Property: CanExecuteChanged is raised whenever the owner reports that property changed
		protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
		{
			if (!(propertyExpression.Body is MemberExpression member))
				throw new ArgumentException("The expression must name a property, like () => Property.", nameof(propertyExpression));
			var owner = member.Expression is ConstantExpression constant ? constant.Value
				: member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
			if (!(owner is INotifyPropertyChanged notifier))
				throw new ArgumentException("The owner of " + member.Member.Name + " does not implement INotifyPropertyChanged.", nameof(propertyExpression));
			var name = member.Member.Name;
			notifier.PropertyChanged += (s, e) =>
			{
				if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) RaiseCanExecuteChanged();
			};
		}
	}

	public class DelegateCommand : DelegateCommandBase
	{
		readonly Action _executeMethod;
		Func<bool> _canExecuteMethod = () => true;

		public DelegateCommand(Action executeMethod)
		{
			_executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
		}

		public void Execute() => _executeMethod();
		public bool CanExecute() => _canExecuteMethod();
		protected override void Execute(object parameter) => Execute();
		protected override bool CanExecute(object parameter) => CanExecute();

		public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
		{
			ObservesPropertyInternal(propertyExpression);
			return this;
		}

		public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
		{
			_canExecuteMethod = canExecuteExpression.Compile();
			ObservesPropertyInternal(canExecuteExpression);
			return this;
		}
	}

	public class DelegateCommand<T> : DelegateCommandBase
	{
		readonly Action<T> _executeMethod;
		Func<T, bool> _canExecuteMethod = parameter => true;

		public DelegateCommand(Action<T> executeMethod)
		{
			_executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
		}

		public void Execute(T parameter) => _executeMethod(parameter);
		public bool CanExecute(T parameter) => _canExecuteMethod(parameter);
		protected override void Execute(object parameter) => Execute(parameter == null ? default(T) : (T)parameter);
		protected override bool CanExecute(object parameter) => CanExecute(parameter == null ? default(T) : (T)parameter);

		public DelegateCommand<T> ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
		{
			ObservesPropertyInternal(propertyExpression);
			return this;
		}

		public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
		{
			var canExecute = canExecuteExpression.Compile();
			_canExecuteMethod = parameter => canExecute();
			ObservesPropertyInternal(canExecuteExpression);
			return this;
		}
	}
}
