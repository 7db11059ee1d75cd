// Stand-in for the phone: the host's part. It starts the app as the phone's activity does, prints
// the screen as text and takes one command a line (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using ReactiveUI;
using Xamarin.Forms;
using Device = Plugin.BLE.Device;

namespace MotorNet.Host
{
    public class Phone
    {
        public App App { get; }

        public Phone(string fileName, string lang)
        {
            Forms.Init();
            // ReactiveUI's main thread is the phone's, the one that reads the commands (its
            // platform build would post to the UI thread).
            RxApp.MainThreadScheduler = CurrentThreadScheduler.Instance;
            App = new App(fileName, lang);
            App.SendStart();
            // A phone's renderer raises Appearing when a page is shown; headless, nothing does, so
            // the first page gets it here by hand.
            App.MainPage.SendAppearing();
        }

        public TabbedPage Tabs => (TabbedPage)((NavigationPage)App.MainPage).CurrentPage;

        // The top modal page, else the current tab.
        public Page Screen => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? Tabs.CurrentPage;

        public string Show()
        {
            var text = new StringBuilder($"== {Screen.Title} ==\n");
            if (Screen == Tabs.CurrentPage)
                text.AppendLine("tabs: " + string.Join("  ", Tabs.Children.Select((tab, i) => $"[{i}] {tab.Title}")));
            var entry = 0;
            foreach (var element in Visible(Screen))
            {
                if (element is Label label)
                    text.AppendLine(label.Text);
                else if (element is Entry box)
                    text.AppendLine($"[{entry++}] " + (string.IsNullOrEmpty(box.Text) ? $"({box.Placeholder})" : box.IsPassword ? new string('*', box.Text.Length) : box.Text));
                else if (element is Button button)
                    text.AppendLine($"<{button.Text}>" + (button.IsEnabled ? "" : " (disabled)"));
                else if (element is ListView list)
                    text.Append(string.Concat(Rows(list).Select((row, i) => $"{i}) {row}\n")));
            }
            return text.ToString();
        }

        // Runs one command; false on quit.
        public bool Do(string line)
        {
            var words = line.Trim().Split(' ');
            var rest = words.Length > 1 ? line.Trim().Substring(words[0].Length + 1) : "";
            var adapter = CrossBluetoothLE.Current.Adapter;
            switch (words[0])
            {
                case "quit":
                    return false;
                case "tab":
                    var old = Tabs.CurrentPage;
                    Tabs.CurrentPage = Tabs.Children[int.Parse(words[1])];
                    old.SendDisappearing();
                    Tabs.CurrentPage.SendAppearing();
                    break;
                case "tap":
                    Visible(Screen).OfType<Button>().First(b => b.Text == rest).SendClicked();
                    break;
                case "type":
                    Visible(Screen).OfType<Entry>().ElementAt(int.Parse(words[1])).Text = rest.Substring(words[1].Length).Trim();
                    break;
                case "pick":
                    // Setting SelectedItem raises ItemSelected as a tap on a phone would, but not
                    // ItemTapped, which a phone also raises.
                    List.SelectedItem = Items(List).ElementAt(int.Parse(words[1]));
                    break;
                case "radio":
                    var state = words.Length > 3 && words[3] == "connected" ? DeviceState.Connected : DeviceState.Disconnected;
                    adapter.ComeInRange(new Device(words[1], int.Parse(words[2]), state));
                    break;
                case "drop":
                    adapter.Disconnect(RowDevice(int.Parse(words[1])));
                    break;
                case "lose":
                    adapter.LoseConnection(RowDevice(int.Parse(words[1])));
                    break;
                default:
                    throw new ArgumentException("commands: tab N, tap TEXT, type N TEXT, pick N, radio NAME RSSI [connected], drop N, lose N, quit");
            }
            return true;
        }

        ListView List => Visible(Screen).OfType<ListView>().First();

        Device RowDevice(int row) => (Device)((ScanResultViewModel)Items(List).ElementAt(row)).Device;

        static IEnumerable<object> Items(ListView list) => list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();

        // Each row as its cell shows it: the visible labels of the item's template.
        static IEnumerable<string> Rows(ListView list) => Items(list).Select(item =>
        {
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            return string.Join(" ", Visible(cell.View).OfType<Label>().Select(label => label.Text));
        });

        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement view && !view.IsVisible)
                yield break;
            yield return element;
            if (element is ListView)
                yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in Visible(child))
                    yield return descendant;
        }

        static void Main(string[] args)
        {
            var phone = new Phone(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            Console.Write(phone.Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "")
                    continue;
                try
                {
                    if (!phone.Do(line))
                        break;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                Console.Write(phone.Show());
            }
        }
    }
}
