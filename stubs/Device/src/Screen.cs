// Stands in for the phone's display and touch screen: what a page shows, as text, and what can be touched on it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Handset
{
	sealed class Screen
	{
		static readonly ConditionalWeakTable<ListView, HashSet<Cell>> appeared = new ConditionalWeakTable<ListView, HashSet<Cell>>();

		readonly List<string> lines = new List<string>();
		readonly List<Cell> appearing = new List<Cell>();
		readonly List<(ListView list, Cell cell)> appearingIn = new List<(ListView, Cell)>();

		public List<(string text, bool enabled, Action tap)> Targets { get; } = new List<(string, bool, Action)>();

		public Dictionary<string, Entry> Entries { get; } = new Dictionary<string, Entry>();

		public List<ListView> Lists { get; } = new List<ListView>();

		public Dialog Dialog { get; private set; }

		public FlyoutPage Flyout { get; private set; }

		public string Text => string.Join(Environment.NewLine, lines);

		/// <summary>
		/// Reads the screen of the application; rows shown for the first time get their
		/// ItemAppearing afterwards, as a list does while it scrolls.
		/// </summary>
		public Screen(Application application, FormsApplicationActivity activity)
		{
			var page = application?.MainPage;
			if (activity == null || page == null)
			{
				lines.Add("(the app is closed)");
				return;
			}
			if (page is FlyoutPage flyout)
			{
				Flyout = flyout;
				page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
			}
			while (page is NavigationPage navigation)
				page = navigation.CurrentPage;
			lines.Add("== " + page.Title + " ==");
			var toolbar = page.ToolbarItems.Select(item => Mark(item.Text, item.IsEnabled)).ToList();
			foreach (var item in page.ToolbarItems)
				Targets.Add((item.Text, item.IsEnabled, ((IMenuItemController)item).Activate));
			if (toolbar.Count > 0)
				lines.Add("toolbar: " + string.Join(" | ", toolbar));
			// Only a ContentPage's content is read. A TabbedPage or any other page shows just its
			// title and toolbar here, though a real phone shows its content too.
			if (page is ContentPage content)
				Read(content.Content, lines);
			Dialog = activity.Dialogs.LastOrDefault();
			if (Dialog != null)
			{
				lines.Add("-- " + Dialog.Title + " --");
				if (!string.IsNullOrEmpty(Dialog.Message))
					lines.Add(Dialog.Message);
				lines.Add(string.Join(" ", Dialog.Choices.Select(choice => "(" + choice + ")")));
			}
			// A real ListView raises ItemAppearing only for rows that scroll into view. Here every
			// row that is read, however far down the list, counts as shown on its first read, and
			// it fires once per list and cell.
			foreach (var (list, cell) in appearingIn)
				if (appeared.GetOrCreateValue(list).Add(cell))
					list.SendCellAppearing(cell);
		}

		static string Mark(string text, bool enabled) => enabled ? "[" + text + "]" : "[" + text + "] (disabled)";

		void Read(Element element, List<string> into)
		{
			if (element == null || element is VisualElement visual && !visual.IsVisible)
				return;
			switch (element)
			{
				case Label label:
					var text = label.FormattedText?.ToString() ?? label.Text;
					if (!string.IsNullOrEmpty(text))
						into.Add(text);
					return;
				case Entry entry:
					var shown = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
					into.Add("{" + entry.Placeholder + ": " + shown + "}" + (entry.IsEnabled ? "" : " (disabled)"));
					if (entry.Placeholder != null)
						Entries[entry.Placeholder] = entry;
					return;
				case Button button:
					into.Add(Mark(button.Text, button.IsEnabled));
					Targets.Add((button.Text ?? "", button.IsEnabled, button.SendClicked));
					return;
				case ActivityIndicator indicator:
					if (indicator.IsRunning)
						into.Add("(busy)");
					return;
				case ListView list:
					ReadList(list, into);
					return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren)
				Read(child, into);
		}

		void ReadList(ListView list, List<string> into)
		{
			Lists.Add(list);
			if (list.IsRefreshing)
				into.Add("(refreshing)");
			if (list.HeaderElement != null)
				Read(list.HeaderElement, into);
			var items = list.TemplatedItems;
			if (list.IsGroupingEnabled)
			{
				for (var g = 0; g < items.Count; g++)
				{
					var group = ((ITemplatedItemsList<Cell>)items).GetGroup(g);
					into.Add("# " + string.Join(" | ", CellTexts(group.HeaderContent)));
					for (var i = 0; i < group.Count; i++)
						ReadRow(list, group[i], g, i, into);
				}
			}
			else
			{
				for (var i = 0; i < items.Count; i++)
					ReadRow(list, items[i], -1, i, into);
			}
			if (list.FooterElement != null)
				Read(list.FooterElement, into);
		}

		void ReadRow(ListView list, Cell cell, int group, int index, List<string> into)
		{
			var texts = CellTexts(cell);
			var row = string.Join(" | ", texts);
			into.Add("- " + row);
			Action tap = group < 0 ? () => list.NotifyRowTapped(index, cell) : () => list.NotifyRowTapped(group, index, cell);
			foreach (var text in texts.Prepend(row).Distinct())
				Targets.Add((text, cell.IsEnabled, tap));
			appearingIn.Add((list, cell));
		}

		List<string> CellTexts(Cell cell)
		{
			var texts = new List<string>();
			switch (cell)
			{
				case TextCell textCell:
					texts.Add(textCell.Text);
					if (!string.IsNullOrEmpty(textCell.Detail))
						texts.Add(textCell.Detail);
					break;
				case ViewCell viewCell:
					Read(viewCell.View, texts);
					break;
			}
			return texts;
		}
	}
}
