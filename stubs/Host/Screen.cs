// Stand-in for the phone's screen and touch: prints the shown page's title and its visible
// elements, numbered, and runs what a tap or typing on them would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace BLEExample.Host
{
    public class Screen
    {
        readonly Application app;
        readonly object drawing = new object();
        List<(string Text, Action<string> Act)> elements = new List<(string, Action<string>)>();

        public Screen(Application app)
        {
            this.app = app;
        }

        public Page ShownPage
        {
            get
            {
                var page = app.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                return page;
            }
        }

        /// <summary>
        /// The shown page as text; its numbered elements are the ones Run acts on.
        /// </summary>
        public string Draw()
        {
            lock (drawing)
            {
                var page = ShownPage;
                elements = new List<(string, Action<string>)>();
                foreach (var item in page.ToolbarItems)
                    Add("(" + (item.Text ?? (item.IconImageSource as FileImageSource)?.File) + ")", _ => ((IMenuItemController)item).Activate());
                Walk(page, false);
                var text = new StringBuilder("== " + page.Title + " ==\n");
                for (int i = 0; i < elements.Count; i++)
                    text.Append(i + 1).Append(". ").Append(elements[i].Text).Append('\n');
                return text.ToString();
            }
        }

        /// <summary>
        /// `N` taps element N, `N text` types into entry N, `back` pops the page.
        /// </summary>
        public void Run(string line)
        {
            line = line.Trim();
            if (line == "back")
            {
                app.MainPage.Navigation.PopAsync();
                return;
            }
            var space = line.IndexOf(' ');
            var number = space < 0 ? line : line.Substring(0, space);
            if (int.TryParse(number, out var n) && n >= 1 && n <= elements.Count)
                elements[n - 1].Act(space < 0 ? null : line.Substring(space + 1));
        }

        void Add(string text, Action<string> act) => elements.Add((text, act));

        void Walk(Element element, bool actionsOnly)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                // Only the Command of the first TapGestureRecognizer runs here, and
                // NumberOfTapsRequired is ignored; a real tap would also raise the recognizer's
                // Tapped event, which this never does.
                Add(Texts(element), _ => { if (((View)element).IsEnabled) tap.Command?.Execute(tap.CommandParameter); });
                return;
            }
            switch (element)
            {
                case Button button:
                    // SendClicked raises Clicked and runs the button's Command, but not Pressed or
                    // Released, which a real touch also raises.
                    Add("<" + button.Text + ">", _ => { if (button.IsEnabled) ((IButtonController)button).SendClicked(); });
                    return;
                case Entry entry:
                    var shown = entry.IsPassword && entry.Text != null ? new string('*', entry.Text.Length) : entry.Text;
                    // The whole typed text is set in one step, so TextChanged fires once per line
                    // instead of once per key as on a soft keyboard, and Completed is never
                    // raised.
                    Add("[" + entry.Placeholder + ": " + shown + "]", text => entry.Text = text);
                    return;
                case Label label when !actionsOnly:
                    Add(label.Text, _ => { });
                    return;
                case RefreshView refresh:
                    Add("pull to refresh", _ => refresh.IsRefreshing = true);
                    break;
                case CollectionView list:
                    foreach (var item in (list.ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                    {
                        var view = (View)list.ItemTemplate.CreateContent();
                        view.BindingContext = item;
                        Add(Texts(view), _ => list.SelectedItem = item);
                        Walk(view, true);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, actionsOnly);
        }

        static string Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return "";
            if (element is Label label)
                return label.Text;
            return string.Join(" ", ((IElementController)element).LogicalChildren.Select(Texts).Where(t => !string.IsNullOrEmpty(t)));
        }
    }
}
