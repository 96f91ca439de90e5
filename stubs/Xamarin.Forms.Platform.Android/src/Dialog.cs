// Stands in for the dialogs Xamarin.Forms' Android platform shows for DisplayAlert and DisplayActionSheet.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Platform.Android
{
	public class Dialog
	{
		readonly Action<string> answer;

		internal Dialog(string title, string message, IList<string> choices, Action<string> answer)
		{
			Title = title;
			Message = message;
			Choices = choices;
			this.answer = answer;
		}

		public string Title { get; }

		public string Message { get; }

		/// <summary>
		/// The buttons, in the order shown.
		/// </summary>
		public IList<string> Choices { get; }

		internal void Answer(string choice) => answer(choice);
	}
}
