/*
 * Wraps a value together with a validation rule and change notification for binding. Value can
 * change freely, while IsValid updates only when Validate runs the rule against the current value.
 * The rule expression is compiled on every call, and any exception counts as invalid.
 */
using System;
using System.Linq.Expressions;
using Prism.Mvvm;

namespace Ace.Common.Validation
{
	public class ValidableProperty<T> : BindableBase, IValidableProperty
	{
		private readonly Expression<Func<T, bool>> _validationExpression;
		private T _value;
		private bool _isValid;
		private string _errorMessage;

		public ValidableProperty(Expression<Func<T, bool>> validationExpression, string errorMessage)
		{
			_validationExpression = validationExpression;
			// The property starts valid so that no error shows before the first Validate.
			// ErrorMessage is fixed here and can only be set from inside the class.
			IsValid = true;
			ErrorMessage = errorMessage;
		}

		public T Value
		{
			get { return _value; }
			set { SetProperty(ref _value, value); }
		}

		public bool IsValid
		{
			get { return _isValid; }
			private set { SetProperty(ref _isValid, value); }
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
			private set { SetProperty(ref _errorMessage, value); }
		}

		public bool Validate()
		{
			try
			{
				
				var validation = _validationExpression.Compile();
				IsValid = validation(Value);
			}
			catch (Exception)
			{
				IsValid = false;
			}

			return IsValid;
		}
	}
}
