using System;
using Acr.UserDialogs;
using Autofac;
using ReactiveUI;

namespace MotorNet
{
	// Receives what ReactiveUI does not handle elsewhere, such as an exception thrown in a
	// ReactiveCommand, and shows it instead of letting it end the app.
	public class GlobalExceptionHandler : IStartable, IObserver<Exception>
	{
		readonly IUserDialogs dialogs;

		public GlobalExceptionHandler(IUserDialogs dialogs)
		{
			this.dialogs = dialogs;
		}

		public void Start()
		{
			RxApp.DefaultExceptionHandler = this;
		}

		public void OnNext(Exception value)
		{
			Console.WriteLine(value);
			dialogs.Alert(value.Message);
		}

		public void OnError(Exception error)
		{
			OnNext(error);
		}

		public void OnCompleted()
		{
		}
	}
}
