// The device stand-in: the phone that TalraRen runs on here. It launches the app's launcher
// activity, prints the screen as text and takes typed taps and the phone's buttons:
//   <number>      taps what is numbered on the screen (a list row, or an element with a tap gesture)
//   menu          opens or closes the side menu
//   home, open    sends the app to the background and brings it back
//   notification  taps the ongoing notification
//   wait N        waits N seconds
//   back          closes the app (as does the end of input)
// Arguments key=value are saved as settings before the launch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using AndroidHost;
using Plugin.Settings;
using Xamarin.Forms;

namespace DeviceStandIn
{
    public class Phone
    {
        const int VisibleRows = 15;
        readonly List<Action> _taps = new List<Action>();

        public static void Main(string[] args)
        {
            foreach (var setting in args.Select(arg => arg.Split('=', 2)).Where(parts => parts.Length == 2))
                CrossSettings.Current.AddOrUpdateValue(setting[0], setting[1]);

            var phone = new Phone();
            phone.Launch();
            Console.WriteLine(phone.Screen());
            string command;
            while ((command = Console.ReadLine()) != null && phone.Run(command.Trim()))
                Console.WriteLine(phone.Screen());
            Launcher.Close();
        }

        public void Launch()
        {
            Launcher.Launch(Assembly.Load("TalraRen.Droid"));
            MainThread.WaitIdle();
        }

        /// <summary>
        /// Carries out one command; false when it closes the app.
        /// </summary>
        public bool Run(string command)
        {
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case "back":
                    return false;
                case "menu":
                    MainThread.Invoke(() =>
                    {
                        if (Application.Current?.MainPage is FlyoutPage flyoutPage)
                            flyoutPage.IsPresented = !flyoutPage.IsPresented;
                    });
                    break;
                case "home":
                    Launcher.Home();
                    break;
                case "open":
                    Launcher.Open();
                    break;
                case "notification":
                    if (!Launcher.TapNotification())
                        Console.WriteLine("(no notification)");
                    break;
                case "wait" when words.Length > 1 && double.TryParse(words[1], out var seconds):
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case var number when int.TryParse(number, out var index) && index >= 1 && index <= _taps.Count:
                    MainThread.Invoke(_taps[index - 1]);
                    break;
                case null:
                    break;
                default:
                    Console.WriteLine($"(unknown command: {command})");
                    break;
            }

            MainThread.WaitIdle();
            return true;
        }

        /// <summary>
        /// The screen as text, with a number before each thing that can be tapped.
        /// </summary>
        public string Screen()
        {
            return MainThread.Invoke(() =>
            {
                _taps.Clear();
                var screen = new StringBuilder();
                if (!Launcher.IsRunning || !(Application.Current?.MainPage is Page page))
                    return "(home screen)";
                if (page is FlyoutPage flyoutPage)
                {
                    Describe(flyoutPage.Detail, screen);
                    if (flyoutPage.IsPresented)
                    {
                        screen.AppendLine("--- side menu ---");
                        Describe(flyoutPage.Flyout, screen);
                    }
                }
                else
                {
                    Describe(page, screen);
                }

                return screen.ToString().TrimEnd();
            });
        }

        void Describe(Page page, StringBuilder screen)
        {
            if (page is NavigationPage navigationPage)
            {
                screen.AppendLine($"=== {navigationPage.CurrentPage.Title} ===");
                page = navigationPage.CurrentPage;
            }

            if (page is ContentPage contentPage)
                foreach (var line in Describe(contentPage.Content))
                    screen.AppendLine(line);
        }

        IEnumerable<string> Describe(View view)
        {
            if (view == null || !view.IsVisible)
                yield break;

            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            string Mark() => tap == null ? "" : $"[{AddTap(() => tap.SendTapped(view))}] ";
            switch (view)
            {
                case Layout<View> layout:
                    foreach (var line in layout.Children.SelectMany(Describe))
                        yield return line;
                    break;
                case ListView listView:
                    var rows = listView.TemplatedItems;
                    // A phone's screen shows the first rows; the rest are counted.
                    for (var i = 0; i < Math.Min(rows.Count, VisibleRows); i++)
                    {
                        var index = i;
                        var cell = rows[i];
                        var row = $"[{AddTap(() => listView.NotifyRowTapped(index, cell))}] ";
                        var selected = Equals(listView.SelectedItem, cell.BindingContext) ? "* " : "";
                        var content = cell is TextCell textCell
                            ? new[] { textCell.Text, textCell.Detail }
                            : Describe(((ViewCell)cell).View).ToArray();
                        yield return row + selected + string.Join("  ", content);
                    }

                    if (rows.Count > VisibleRows)
                        yield return $"({rows.Count - VisibleRows} more rows)";
                    break;
                case Label label:
                    var text = (label.FormattedText?.ToString() ?? label.Text)?.Trim();
                    if (!string.IsNullOrEmpty(text))
                        yield return Mark() + text;
                    break;
                case Image image:
                    yield return Mark() + (image.Source is UriImageSource uriSource ? uriSource.Uri.ToString() : (image.Source as FileImageSource)?.File);
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    yield return "(loading...)";
                    break;
                case BoxView _:
                    yield return tap == null ? "----------" : Mark().Trim();
                    break;
            }
        }

        int AddTap(Action tap)
        {
            _taps.Add(tap);
            return _taps.Count;
        }
    }
}
